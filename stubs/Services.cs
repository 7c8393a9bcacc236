// Stand-in for the DORTATEC map client ("GisMap"): its message hub, error log, tools, rights and
// video registry, with only the members that IPCameraJY calls.
using System;
using System.Collections;
using System.Xml;

namespace DORTATEC
{
    public static class PublicMessage
    {
        public static void CallClientMain(XmlNode message)
        {
            Console.WriteLine(message.OuterXml);
        }
    }

    public static class ErrorsAccess
    {
        public static void Write(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }

    public static class CommonTools
    {
        // The IPv4 address after the given one, carrying into the octets before it.
        public static string GetNextIP(string ip)
        {
            string[] parts = ip.Split('.');
            if (parts.Length != 4)
            {
                throw new FormatException("Not an IPv4 address: " + ip);
            }
            uint value = 0;
            foreach (string part in parts)
            {
                value = value * 256 + byte.Parse(part);
            }
            value++;
            return (value >> 24) + "." + (value >> 16 & 255) + "." + (value >> 8 & 255) + "." + (value & 255);
        }
    }

    public static class RightManager
    {
        public static ArrayList ArrayFuncation = new ArrayList();
    }

    public static class VideoManager
    {
        public static Hashtable HashVideoDevice = new Hashtable();
    }
}
