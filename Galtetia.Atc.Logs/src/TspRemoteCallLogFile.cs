/*
 * Builds the SD card and RAM paths from NameOfLog (remoteCallPerBus.gz) just before the base
 * download, so the paths follow any change to NameOfLog. It runs RemoveLastRecordIfBad with 33
 * before the base timestamp update.
 */
namespace Galtetia.Atc.Logs
{
    public class TspRemoteCallLogFile : AtcLogFileBase
    {
        public TspRemoteCallLogFile()
        {
            NameOfLog = "remoteCallPerBus";
        }

        public override FtpAccessResponse GetLogFile()
        {
            RemoteFileWithSd = _baseDirOnSdCard + NameOfLog + ".gz";
            RemoteFileWithoutSd = _baseDirInRam + NameOfLog + ".gz";
            return base.GetLogFile();
        }

        public override void UpdateTimestampsForFile()
        {
            RemoveLastRecordIfBad(33);
            base.UpdateTimestampsForFile();
        }
    }
}
