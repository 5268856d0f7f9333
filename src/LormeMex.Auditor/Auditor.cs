/*
 * COM registration and unregistration call these static hooks with the type being registered;
 * neither adds any registry entries.
 */
using System;
using System.Runtime.InteropServices;

namespace LormeMex.Auditor
{
    [ComVisible(true)]
    public class Auditor
    {
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
        }


        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
        }



    }
}
