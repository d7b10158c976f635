/*
 * Points the shared base download at perSplit.gz on the SD card and in RAM, and checks the last
 * record before the base timestamp update. The file name here is written out rather than built
 * from NameOfLog.
 */
namespace Galtetia.Atc.Logs
{
    public class SplitLogFile : AtcLogFileBase
    {
        public SplitLogFile()
        {
            NameOfLog = "perSplit";
        }

        public override FtpAccessResponse GetLogFile()
        {
            RemoteFileWithSd = _baseDirOnSdCard + @"perSplit.gz";
            RemoteFileWithoutSd = _baseDirInRam + @"perSplit.gz";
            return base.GetLogFile();
        }

        public override void UpdateTimestampsForFile()
        {
            RemoveLastRecordIfBad(3);
            base.UpdateTimestampsForFile();
        }
    }
}
