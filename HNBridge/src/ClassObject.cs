using System;
using System.Reflection;

namespace HNBridge
{
    /// <summary>
    /// One object that the script side works on: its class, its instance and the assembly that
    /// classes are looked up in.
    /// </summary>
    public class ClassObject
    {
        public Type Class
        {
            get;
            set;
        }

        public object Instance
        {
            get;
            set;
        }

        public Assembly Assembly
        {
            get;
            set;
        }
    }
}
