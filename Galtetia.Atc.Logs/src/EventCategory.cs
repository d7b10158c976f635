/*
 * Event groups assigned by CuLogRecord. Reserved catches every unmapped code, and ActivePhase, as
 * the first member, is the default.
 */
namespace Galtetia.Atc.Logs
{
    public enum EventCategory
    {
        ActivePhase,
        ActivePedestrian,
        BarrierRing,
        PhaseControl,
        Overlap,
        Detector,
        Preemption,
        Coordination,
        CabinetSystem,
        Transit,
        PedDetector,
        Reserved
    }
}
