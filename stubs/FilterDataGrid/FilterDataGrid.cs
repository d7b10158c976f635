/*
 * Stands in for the FilterDataGrid NuGet package, which is not served here. ListWindow uses only
 * the members that DataGrid itself has, so the control is a plain DataGrid under the package's name.
 */
namespace FilterDataGrid
{
    public class FilterDataGrid : System.Windows.Controls.DataGrid
    {
    }
}
