// Stand-in for KellermanSoftware.Common, which no registry serves: only the members this project calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Humanizer;

namespace KellermanSoftware.Common
{
    public static class FileUtil
    {
        public static string ExtractPath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }
    }

    public static class ObjectUtil
    {
        /// <summary>
        /// Each member's Description attribute where it has one, else its name.
        /// </summary>
        public static List<string> EnumToList<T>()
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static).Select(Describe).ToList();
        }

        /// <summary>
        /// Reads back a member from its name or its description.
        /// </summary>
        public static T ConvertEnum<T>(string text)
        {
            FieldInfo member = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => string.Equals(f.Name, text, StringComparison.OrdinalIgnoreCase)
                                     || string.Equals(Describe(f), text, StringComparison.OrdinalIgnoreCase));
            if (member == null)
                throw new ArgumentException($"{text} is not a {typeof(T).Name}");
            return (T)member.GetValue(null);
        }

        private static string Describe(FieldInfo member)
        {
            return member.GetCustomAttribute<DescriptionAttribute>()?.Description ?? member.Name;
        }
    }

    public static class ProcessUtil
    {
        public static void Shell(string path, string arguments, ProcessWindowStyle windowStyle, bool wait)
        {
            var info = new ProcessStartInfo(path, arguments) { UseShellExecute = true, WindowStyle = windowStyle };
            using (Process process = Process.Start(info))
            {
                if (wait)
                    process?.WaitForExit();
            }
        }
    }

    public static class Pluralization
    {
        public static string MakePlural(string word)
        {
            return word.Pluralize(inputIsKnownToBeSingular: false);
        }

        public static string MakeSingular(string word)
        {
            return word.Singularize(inputIsKnownToBePlural: false);
        }
    }
}
