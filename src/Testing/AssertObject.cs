/*
 * Plain value record for one assertion result: its instance, status, names, message and elapsed
 * milliseconds.
 */
using System;

namespace Bedrock.Testing
{
    public struct AssertObject
    {
        public Guid InstanceId;
        public Goo.TestStatus Status;
        public string Name;
        public string GroupName;
        public string Message;
        public double ElapsedMs;
    }
}
