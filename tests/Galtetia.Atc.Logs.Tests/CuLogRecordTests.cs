/*
 * Checks that setting EventId yields the expected EventGroup, using one code per category plus an
 * undefined code and a reserved code.
 */
using Xunit;

namespace Galtetia.Atc.Logs.Tests
{
    public class CuLogRecordTests
    {
        [Fact]
        public void EventIdFilesEachCodeUnderItsCategory()
        {
            // (EventId)30 has no named member and still maps to Reserved.
            var expected = new (EventId, EventCategory)[]
            {
                (EventId.PhaseGapOut, EventCategory.ActivePhase),
                (EventId.PedestrianBeginWalk, EventCategory.ActivePedestrian),
                (EventId.PedestrianCallRegistered, EventCategory.PhaseControl),
                (EventId.DetectorOn, EventCategory.Detector),
                (EventId.PedDetectorOn, EventCategory.PedDetector),
                (EventId.Split20Change, EventCategory.Coordination),
                (EventId.TspClearanceBegin, EventCategory.Transit),
                (EventId.PeerToPeerDataSlotChange3, EventCategory.CabinetSystem),
                (EventId.TimePlanChangeTOD, EventCategory.ActivePhase),
                ((EventId)30, EventCategory.Reserved),
                (EventId.GALTETIA_OVERLAP, EventCategory.Reserved),
            };
            // One record is reused, so EventGroup must follow each newly set EventId.
            var record = new CuLogRecord();
            foreach (var (id, category) in expected)
            {
                record.EventId = id;
                // Comparing tuples puts the id in any failure message.
                Assert.Equal((id, category), (record.EventId, record.EventGroup));
            }
        }
    }
}
