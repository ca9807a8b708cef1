/*
 * Tests LibraryComponent on the sample CmpLib document. It must read the first component and its
 * parameters, and Save must write parameter, component type and file name changes that a reopened
 * document returns. A document without a component set must be refused with an exception. Each
 * test opens its own file.
 */
using System;
using System.IO;
using System.Linq;
using ComponentLib;
using SingleComponentEditor.Infrastructure;
using SingleComponentEditor.Infrastructure.Wrappers;
using Xunit;

namespace SingleComponentEditor.Tests
{
    public class LibraryComponentTests
    {
        /// <summary>
        /// Parameters() is called again for each index; the result is null when no parameter has
        /// the name.
        /// </summary>
        private static string ParameterValue(LibraryComponent library, string name) =>
            Enumerable.Range(0, library.Component.Parameters().Count())
                .Select(i => IParameterListHelper.Get(library.Component.Parameters(), i))
                .FirstOrDefault(p => p.GetName() == name)?.GetValue();

        [Fact]
        public void ReadsTheFirstComponentOfTheDocument()
        {
            var library = new LibraryComponent(TestFiles.Open(TestFiles.CopySample()));

            Assert.True(library.IsAssigned);
            Assert.Equal("RES-10K-0603", library.ComponentHrid);
            Assert.Equal("10k", ParameterValue(library, "Comment"));
            Assert.Equal("Resistor 10k 1% 0603", ParameterValue(library, "Description"));
            Assert.Contains("Package", new RequiredParameterList(library.CmpSet.RequiredParameters()).Select(p => p.GetParameterName()));
        }

        [Fact]
        public void SaveWritesChangesThatAreThereWhenTheFileIsOpenedAgain()
        {
            var library = new LibraryComponent(TestFiles.Open(TestFiles.CopySample()));
            // Adding a parameter takes two steps: a required-parameter entry is added to the
            // component set, then a parameter built from it is added to the component.
            var required = library.NewRequiredParameter("Power");
            library.CmpSet.RequiredParameters().Add(required);
            var parameter = library.NewParameter(required);
            parameter.SetValue("0.1W");
            library.Component.Parameters().Add(parameter);
            library.ComponentTypeGuids = new[] { "{TYPE-1}", "{TYPE-2}" };
            library.FileName = "Renamed.CmpLib";
            // SetModified marks the document changed, and the assertion after Save expects that
            // mark to be cleared.
            library.SetModified();

            library.Save();

            Assert.False(((DXP.IServerDocument)library.CmpLibDoc).GetModified());
            Assert.True(File.Exists(library.FilePath));
            var reopened = new LibraryComponent(TestFiles.Reopen(library.CmpLibDoc));
            Assert.Equal("Renamed.CmpLib", reopened.FileName);
            Assert.Equal("0.1W", ParameterValue(reopened, "Power"));
            Assert.Equal(new[] { "{TYPE-1}", "{TYPE-2}" }, reopened.ComponentTypeGuids);
        }

        [Fact]
        public void RefusesADocumentWithoutAComponentSet()
        {
            var path = Path.Combine(TestFiles.NewFolder(), "Empty.CmpLib");
            // The root element has no ComponentSet child, so the constructor must throw a plain
            // Exception with exactly the message below.
            File.WriteAllText(path, "<CmpLib />");

            var error = Assert.Throws<Exception>(() => new LibraryComponent(TestFiles.Open(path)));

            Assert.Equal("Component set cannot be null", error.Message);
        }
    }
}
