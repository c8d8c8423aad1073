/*
 * Named job handling steps, numbered from zero in declaration order: initialisation items, scan
 * and align items, focus items, UI, purge and map check, then the inspection start and end stages.
 */
namespace Valritix.Auto
{
    public enum JobHandleItem
    {
        InitJob,
        InitRunOption,
        InitWafers,
        InitCoreRes,
        WaitCoreRes,
        SetGoldenParam,
        InitPitchs,
        InitStrips,
        InitTask,
        InitScanObj,
        PreScan,
        Scan,
        AlignPattern,
        AlignUnPattern,
        LocateStartPoint,
        PassiveFocus,
        SetFocus,
        InitUI,
        NitrogenPurge,
        MapCheck,
        InspectStarting,
        InspectStarted,
        InspectEnding,
        InspectEnded,
    }
}
