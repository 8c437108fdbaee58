using System;
using System.Collections.Generic;

namespace HNBridge
{
    /// <summary>
    /// The bridge's static state, shared by every HspDotNetBridge in the app domain.
    /// </summary>
    public static class HNBStack
    {
        private static ClassObject currentClsObj;

        /// <summary>
        /// Objects kept by TakeDown under a name, for TakeUp, Remove and class:// arguments.
        /// </summary>
        public static Dictionary<string, ClassObject> ClassObjects = new Dictionary<string, ClassObject>();

        public static string LastStatus;
        public static object LastObject;
        public static Exception Exception;

        /// <summary>
        /// The object that every command works on. A new empty one is made whenever none is
        /// current, at a script's start and after TakeDown.
        /// </summary>
        public static ClassObject CurrentClsObj
        {
            get
            {
                if (currentClsObj == null)
                {
                    currentClsObj = new ClassObject();
                }
                return currentClsObj;
            }
            set
            {
                currentClsObj = value;
            }
        }
    }
}
