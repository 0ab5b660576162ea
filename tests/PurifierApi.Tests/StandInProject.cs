// Writes a small project in the raw-data engine stand-in's own format (stubs/mdroapi): the stand-in's
// project manager creates it, the given streams are written into it, and it is saved.
using System;
using System.Reflection;
using System.Text;
using mdroapi;
using quasanix.purifier_api;
using quasanix.purifier_api.config;

namespace PurifierApi.Tests
{
    internal static class StandInProject
    {
        /// <summary>Makes the project at path, holding each (stream, segment, text) given.</summary>
        internal static string Make(string path, params (mdroProjectStm_e stream, int segment, string text)[] streams)
        {
            MDROProject project = new MDROProjectManager().Create(path, (int)mdroProjectCreate_e.mdroProjectOverwriteExisting, null);
            foreach (var s in streams)
            {
                var io = (MDROProjectIOStream)project.OpenStream((int)mdroOpenFileFlag_e.mdroOpenFileFlag_Write, s.stream, s.segment);
                io.BeginStreamOp(0);
                Array bytes = Encoding.UTF8.GetBytes(s.text);
                io.WriteBytes(ref bytes);
                io.EndStreamOp(true);
            }
            project.Save();
            project.Close();
            return path;
        }

        /// <summary>
        /// The configuration files come from a search server, which the tests don't have: empty
        /// ones take their place, and the masses object holds the standard masses.
        /// </summary>
        internal static void BlankConfigFiles(ProjectManager manager)
        {
            foreach (string field in new[] { "enzymeFile_", "masses_", "modFile_" })
            {
                FieldInfo f = typeof(MascotConfigFiles).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                f.SetValue(manager.MascotConfigFiles, Activator.CreateInstance(f.FieldType));
            }
        }
    }
}
