/*
 * Serializable pair of a task's unique identifier and name.
 */
using System;

namespace SPACommon
{
    [Serializable]
    public class TaskInformation
    {
        public string UniqueIdentifier { get; set; }
        public string Name { get; set; }
    }
}
