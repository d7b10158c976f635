/*
 * Holds one decoded controller event and files it under an EventCategory whenever its event code
 * is assigned. Assigning EventId runs SetEventGroup, which maps each listed code to a category and
 * every other code to Reserved, so EventGroup follows EventId without a separate call. EventGroup
 * stays publicly settable, so a later assignment overrides the mapping until EventId is set again.
 * Timestamp and TimestampString are stored independently and are never reconciled.
 */
using System;

namespace Galtetia.Atc.Logs
{
    public class CuLogRecord
    {
        public DateTime Timestamp { get; set; }
        public string TimestampString { get; set; }
        public long Index { get; set; }

        /// <summary>
        /// A backing field is needed because the setter must run SetEventGroup after storing the
        /// code.
        /// </summary>
        private EventId _eventId;
        public EventId EventId 
        {
            get => _eventId;
            set 
            {
                // The code is stored before SetEventGroup runs because the switch reads the
                // EventId property, not the incoming value; in the reverse order the previous code
                // would be categorized.
                _eventId = value;
                SetEventGroup();
            }
        }
        public long EventValue { get; set; }
        /// <summary>
        /// Until EventId is first assigned, this holds its default ActivePhase, the first
        /// EventCategory member, even though no event has been mapped. In an object initializer,
        /// setting EventGroup after EventId overrides the mapped value.
        /// </summary>
        public EventCategory EventGroup { get; set; }


        /// <summary>
        /// Example: assigning EventId.PhaseGapOut matches the first block and sets ActivePhase. A
        /// code matching no case, including a numeric value with no named member, falls to default
        /// and gets Reserved.
        /// </summary>
        private void SetEventGroup()
        {
            switch (EventId)
            {
                case EventId.PhaseOn:
                case EventId.PhaseBeginGreen:
                case EventId.PhaseCheck:
                case EventId.PhaseMinComplete:
                case EventId.PhaseGapOut:
                case EventId.PhaseMaxOut:
                case EventId.PhaseForceOff:
                case EventId.PhaseGreenTermination:
                case EventId.PhaseBeginYellowChange:
                case EventId.PhaseEndYellowChange:
                case EventId.PhaseBeginRedClearance:
                case EventId.PhaseEndRedClearance:
                case EventId.PhaseInactive:
                case EventId.ExtensionTimerGapOut:
                case EventId.PhaseSkipped:
                case EventId.ExtensionTimerReductionStart:
                case EventId.ExtensionTimerMinimumAchieved:
                case EventId.AddedInitialComplete:
                case EventId.NextPhaseDecision:
                // TSPEarlyForceOffActive is ActivePhase, while TSPEarlyForceOff further down is
                // Transit. Likewise, PreemptionForceOffActive here differs from PreemptionForceOff
                // under Preemption.
                case EventId.TSPEarlyForceOffActive:
                case EventId.PreemptionForceOffActive:
                    EventGroup = EventCategory.ActivePhase;
                    break;
                // These are pedestrian signal indications; pedestrian detector codes are kept
                // apart under PedDetector.
                case EventId.PedestrianBeginWalk:
                case EventId.PedestrianBeginChangeInterval:
                case EventId.PedestrianBeginSolidDontWalk:
                case EventId.PedestrianDark:
                case EventId.ExtendedPedestrianChangeInterval:
                case EventId.OversizedPedestrianServed:
                    EventGroup = EventCategory.ActivePedestrian;
                    break;
                // FYABeginPermissive and FYAEndPermissive share BarrierRing with
                // BarrierTermination.
                case EventId.BarrierTermination:
                case EventId.FYABeginPermissive:
                case EventId.FYAEndPermissive:
                    EventGroup = EventCategory.BarrierRing;
                    break;
                // Holds, calls, omits, MAX selection and advance warning sign control all count as
                // PhaseControl. PedestrianCallRegistered belongs here, not under PedDetector.
                case EventId.PhaseHoldActive:
                case EventId.PhaseHoldReleased:
                case EventId.PhaseCallRegistered:
                case EventId.PhaseCallDropped:
                case EventId.PedestrianCallRegistered:
                case EventId.PhaseOmitOn:
                case EventId.PhaseOmitOff:
                case EventId.PedestrianOmitOn:
                case EventId.PedestrianOmitOff:
                case EventId.MAX1InEffect:
                case EventId.MAX2InEffect:
                case EventId.DynamicMAXInEffect:
                case EventId.DynamicMAXStepUp:
                case EventId.DynamicMAXStepDown:
                case EventId.AdvanceWarningSignOnControl:
                case EventId.AdvanceWarningSignOffControl:
                    EventGroup = EventCategory.PhaseControl;
                    break;
                // Vehicle and pedestrian overlap indications share one Overlap category.
                case EventId.OverlapBeginGreen:
                case EventId.OverlapBeginTrailingGreen:
                case EventId.OverlapBeginYellow:
                case EventId.OverlapBeginRedClearance:
                case EventId.OverlapOff:
                case EventId.OverlapDark:
                case EventId.PedestrianOverlapBeginWalk:
                case EventId.PedestrianOverlapBeginClearance:
                case EventId.PedestrianOverlapBeginSolidDontWalk:
                case EventId.PedestrianOverlapDark:
                case EventId.AdvanceWarningSignOnOverlap:
                case EventId.AdvanceWarningSignOffOverlap:
                    EventGroup = EventCategory.Overlap;
                    break;
                // These are vehicle detector state and fault codes; pedestrian detector codes
                // follow separately.
                case EventId.DetectorOff:
                case EventId.DetectorOn:
                case EventId.DetectorRestored:
                case EventId.DetectorFaultOther:
                case EventId.DetectorFaultWatchdogFault:
                case EventId.DetectorFaultOpenLoopFault:
                case EventId.DetectorFaultShortedLoopFault:
                case EventId.DetectorFaultExcessiveChangeFault:
                    EventGroup = EventCategory.Detector;
                    break;
                case EventId.PedDetectorOff:
                case EventId.PedDetectorOn:
                case EventId.PedestrianDetectorFailed:
                case EventId.PedestrianDetectorRestored:
                    EventGroup = EventCategory.PedDetector;
                    break;
                // These are preemption inputs and service stages; PreemptionForceOffActive was
                // already taken as ActivePhase above.
                case EventId.PreemptAdvanceWarningInput:
                case EventId.PreemptInputOn:
                case EventId.PreemptGateDownInputReceived:
                case EventId.PreemptInputOff:
                case EventId.PreemptEntryStarted:
                case EventId.PreemptionBeginTrackClearance:
                case EventId.PreemptionBeginDwellService:
                case EventId.PreemptionLinkActiveOn:
                case EventId.PreemptionLinkActiveOff:
                case EventId.PreemptionMaxPresenceExceeded:
                case EventId.PreemptionBeginExitInterval:
                case EventId.PreemptionForceOff:
                    EventGroup = EventCategory.Preemption;
                    break;
                // This is the first Transit block; the Tsp bar and clearance codes further down
                // also map to Transit.
                case EventId.TSPDetectorOff:
                case EventId.TSPDetectorOn:
                case EventId.TSPCheckIn:
                case EventId.TSPAdjustmentToEarlyGreen:
                case EventId.TSPAdjustmentToExtendGreen:
                case EventId.TSPCheckOut:
                case EventId.TSPEarlyForceOff:
                case EventId.TSPServiceStart:
                case EventId.TSPServiceEnd:
                    EventGroup = EventCategory.Transit;
                    break;
                // Coordination covers pattern, cycle, offset, splits 1 to 16, logic statements and
                // unit control status. Splits 17 to 32 are listed in a later block with the same
                // result.
                case EventId.CoordPatternChange:
                case EventId.CycleLengthChange:
                case EventId.OffsetLengthChange:
                case EventId.Split1Change:
                case EventId.Split2Change:
                case EventId.Split3Change:
                case EventId.Split4Change:
                case EventId.Split5Change:
                case EventId.Split6Change:
                case EventId.Split7Change:
                case EventId.Split8Change:
                case EventId.Split9Change:
                case EventId.Split10Change:
                case EventId.Split11Change:
                case EventId.Split12Change:
                case EventId.Split13Change:
                case EventId.Split14Change:
                case EventId.Split15Change:
                case EventId.Split16Change:
                case EventId.CoordCycleStateChange:
                case EventId.CoordinatedPhaseYieldPoint:
                case EventId.CoordinatedPhaseBegin:
                case EventId.LogicStatementTrue:
                case EventId.LogicStatementFalse:
                case EventId.UnitControlStatusChange:
                case EventId.AdditionalCycleLengthChange:
                    EventGroup = EventCategory.Coordination;
                    break;
                // These are cabinet inputs, alarms, clock and power events; the peer-to-peer data
                // slot codes below also end up here.
                case EventId.TestInputOn:
                case EventId.TestInputOff:
                case EventId.UnitFlashStatusChange:
                case EventId.UnitAlarmStatus1Change:
                case EventId.AlarmGroupStateChange:
                case EventId.SpecialFunctionOutputOn:
                case EventId.SpecialFunctionOutputOff:
                case EventId.ManualcontrolEnableOnOff:
                case EventId.IntervalAdvanceOnOff:
                case EventId.StopTimeInputOnOff:
                case EventId.ControllerClockUpdated:
                case EventId.PowerFailureDetected:
                case EventId.PowerRestored:
                case EventId.VendorSpecificAlarm:
                case EventId.AlarmOn:
                case EventId.AlarmOff:
                case EventId.AuxSwitchOnOff:
                    EventGroup = EventCategory.CabinetSystem;
                    break;
                // These get the same category as Split1Change to Split16Change but sit in a
                // separate block. A new split code must be added to one of the two blocks, or it
                // falls to Reserved.
                case EventId.Split17Change:
                case EventId.Split18Change:
                case EventId.Split19Change:
                case EventId.Split20Change:
                case EventId.Split21Change:
                case EventId.Split22Change:
                case EventId.Split23Change:
                case EventId.Split24Change:
                case EventId.Split25Change:
                case EventId.Split26Change:
                case EventId.Split27Change:
                case EventId.Split28Change:
                case EventId.Split29Change:
                case EventId.Split30Change:
                case EventId.Split31Change:
                case EventId.Split32Change:
                    EventGroup = EventCategory.Coordination;
                    break;
                // These bar and clearance codes share Transit with the TSP detector and check-in
                // codes above.
                case EventId.TspVerticalBarBegin:
                case EventId.TspClearanceBegin:
                case EventId.TspSteadyHorizontalBarBegin:
                case EventId.TspFlashingHorizontalBarBegin:
                case EventId.TspVerticalBarComplete:
                case EventId.TspClearanceComplete:
                case EventId.TspSteadyHorizontalBarComplete:
                case EventId.TspFlashingHorizontalBarComplete:
                    EventGroup = EventCategory.Transit;
                    break;
                // All sixteen slot codes are CabinetSystem.
                case EventId.PeerToPeerDataSlotChange1:
                case EventId.PeerToPeerDataSlotChange2:
                case EventId.PeerToPeerDataSlotChange3:
                case EventId.PeerToPeerDataSlotChange4:
                case EventId.PeerToPeerDataSlotChange5:
                case EventId.PeerToPeerDataSlotChange6:
                case EventId.PeerToPeerDataSlotChange7:
                case EventId.PeerToPeerDataSlotChange8:
                case EventId.PeerToPeerDataSlotChange9:
                case EventId.PeerToPeerDataSlotChange10:
                case EventId.PeerToPeerDataSlotChange11:
                case EventId.PeerToPeerDataSlotChange12:
                case EventId.PeerToPeerDataSlotChange13:
                case EventId.PeerToPeerDataSlotChange14:
                case EventId.PeerToPeerDataSlotChange15:
                case EventId.PeerToPeerDataSlotChange16:
                    EventGroup = EventCategory.CabinetSystem;
                    break;
                // TimePlanChangeTOD and TimePlanChangeScript map to ActivePhase, not Coordination.
                case EventId.TimePlanChangeTOD:
                case EventId.TimePlanChangeScript:
                    EventGroup = EventCategory.ActivePhase;
                    break;
                // Any EventId member without a case lands here, so a code needs its own case to be
                // categorized.
                default:
                    EventGroup = EventCategory.Reserved;
                    break;
            }
        }
    }
}
