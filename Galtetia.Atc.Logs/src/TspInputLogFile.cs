/*
 * Builds the SD card and RAM paths from NameOfLog (tspPerRun.gz) just before the base download, so
 * the paths follow any change to NameOfLog. It runs RemoveLastRecordIfBad with 14 before the base
 * timestamp update.
 */
namespace Galtetia.Atc.Logs
{
    public class TspInputLogFile : AtcLogFileBase
    {
        public TspInputLogFile()
        {
            NameOfLog = "tspPerRun";
        }

        public override FtpAccessResponse GetLogFile()
        {
            RemoteFileWithSd = _baseDirOnSdCard + NameOfLog + ".gz";
            RemoteFileWithoutSd = _baseDirInRam + NameOfLog + ".gz";
            return base.GetLogFile();
        }

        public override void UpdateTimestampsForFile()
        {
            RemoveLastRecordIfBad(14);
            base.UpdateTimestampsForFile();
        }
    }
}
