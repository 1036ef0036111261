/*
 * Tests the data-processing helpers: loading named classifiers from XML, reporting empty values, a
 * tuple family, and string extensions. Classifier files are written to the temp folder and deleted
 * after use.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    using System.ObjectModel.DataProcessing;

    public class DataProcessingTests
    {
        /// <summary>
        /// Writes two classifiers under a unique temp name. The caller must delete the file.
        /// </summary>
        private static string ClassifierFile()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(file,
                "<Классификаторы>" +
                "<Классификатор Имя=\"Имена\"><Элемент Id=\"1\" Value=\"Иван\" Sex=\"М\"/><Элемент Id=\"2\" Value=\"Мария\" Sex=\"Ж\"/></Классификатор>" +
                "<Классификатор Имя=\"Банки\"><Элемент Id=\"1\" Value=\"Сбербанк\"/></Классификатор>" +
                "</Классификаторы>");
            return file;
        }

        [Fact]
        public void ClassifierLoadsNamedListWithExtraAttributes()
        {
            var file = ClassifierFile();
            try
            {
                // Only the classifier whose Имя matches is read. Its extra attributes such as Sex
                // stay reachable through RawXElement.
                var names = Classifier.Load("Имена", file);
                Assert.Equal(new[] { "Иван", "Мария" }, names.Select(i => i.Value));
                var item = names.Items.Single(i => i.Id == "2");
                Assert.Equal("Ж", item.RawXElement.Attribute("Sex").Value);
                // A name with no classifier in the file gives an empty list.
                Assert.Empty(Classifier.Load("Отчества", file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ClassifierFromMissingFileIsEmpty()
        {
            // A file that does not exist gives an empty classifier instead of an exception.
            Assert.Empty(Classifier.Load("Имена", Guid.NewGuid() + ".xml").Items);
        }

        [Fact]
        public void ValidatorReportsOnlyEmptyValues()
        {
            var owner = new object();
            // One tuple is given for an empty value, in the order state, message, property name,
            // owner.
            var result = Validator.IsNullOrEmpty("", DataErrorInfoState.Error, "Не заполнено", "Номер", owner).Single();
            Assert.Equal(DataErrorInfoState.Error, result.Item1);
            Assert.Equal("Не заполнено", result.Item2);
            Assert.Equal("Номер", result.Item3);
            Assert.Same(owner, result.Item4);
            Assert.Empty(Validator.IsNullOrEmpty("1234", DataErrorInfoState.Error, "Не заполнено", "Номер", owner));
        }
    

        [Fact]
        public void TuplesCastAlongTheChainAndMutate()
        {
            // These asserts need tuples where a larger tuple derives from a smaller one and items
            // can be written. The using inside the namespace is searched before the outer using
            // System.
            Tuple<ICloneable> tag = new Tuple<ICloneable, string>(new[] { 1 }, "");
            Assert.Equal(1, ((int[])tag.Item1)[0]);

            object stored = Tuple.Create("доход", "описание", 3);
            Assert.Equal("описание", ((Tuple<string, string>)stored).Item2);

            var counter = new Tuple<string, int>("адрес", 1);
            counter.Item2++;
            Assert.Equal(2, counter.Item2);
        }

        [Fact]
        public void StringExtensionsOnTypedText()
        {
            // The first letter is raised and the rest is kept. Empty text stays empty.
            Assert.Equal("Иванов", "иванов".ToUpLetrString());
            Assert.Equal("", "".ToUpLetrString());
            // Spaces are trimmed at both ends, and null passes through as null.
            Assert.Equal("ООО Ромашка", "  ООО Ромашка ".TrimIfNotNull());
            Assert.Null(((string)null).TrimIfNotNull());
        }
    }
}
