/*
 * Three serializable classes that declare no members at all.
 */
using System;

namespace SPAInternal.Objects
{
    [Serializable]
    public class SetBase
    {
    }

    [Serializable]
    public class ReportItem
    {
    }

    [Serializable]
    public class TargetOutputItem
    {
    }
}
