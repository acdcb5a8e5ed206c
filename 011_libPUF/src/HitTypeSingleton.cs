/*
 * Holds a process-wide hit Type that Experiment sets while reading analysis elements, and maps a
 * search type name to a hit class, defaulting to StandardHit.
 */
using System;

public class HitTypeSingleton
{
    private static Type _hitType;
    public static Type HitType
    {
        get { return _hitType; }
        set { _hitType = value; }
    }

    private HitTypeSingleton()
    {

    }

    public static Type getHitType(string search_type)
    {
        switch (search_type)
        {
            case "sequence_tag":
                return typeof(libPUF.SequenceTagHit);
            default:
                return typeof(libPUF.StandardHit);
        }
    }
}
