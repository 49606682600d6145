/*
 * Writes the files that publish a folder as a collection: the stackconfig in the root folder, in
 * the form StackViewModel.ProcessStackConfig parses, and in each subfolder its own description
 * file, in the form SubStackViewModel reads.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MelmeNo.Stacks.ViewModels;

namespace MelmeNo.Stacks.Utilities
{
    public static class StackGeneratorUtilities
    {
        public const string StackConfigFileName = "stackconfig.xml";
        public const string SubStackFileName = "substack.xml";

        /// <summary>
        /// Writes the stackconfig element with the dialog's name, domain and stack directory, its
        /// description, and one substack element per subfolder whose name and dir are the folder's
        /// name, to the stackconfig file in the dialog's root folder.
        /// </summary>
        public static void GenerateStackConfigurationFile(GenerateStackDialogViewModel vm, DirectoryInfo[] subdirectories)
        {
            var stackConfigElement = new XElement("stackconfig",
                new XAttribute("name", vm.Name),
                new XAttribute("domain", vm.Domain),
                new XAttribute("stackdir", vm.StackDir),
                new XElement("description", vm.Description),
                subdirectories.Select(subdirectory => new XElement("substack",
                    new XAttribute("name", subdirectory.Name),
                    new XAttribute("dir", subdirectory.Name))));

            new XDocument(stackConfigElement).Save(Path.Combine(vm.RootFolder, StackConfigFileName));
        }

        /// <summary>
        /// Writes the subfolder's description file: a substack element named after the folder with
        /// one file element per file in it.
        /// </summary>
        public static void GenerateSubStack(DirectoryInfo subdirectory)
        {
            var subStackElement = new XElement("substack",
                new XAttribute("name", subdirectory.Name),
                subdirectory.GetFiles()
                    .Where(file => file.Name != SubStackFileName)
                    .Select(file => new XElement("file", new XAttribute("name", file.Name))));

            new XDocument(subStackElement).Save(Path.Combine(subdirectory.FullName, SubStackFileName));
        }
    }
}
