/*
 * Tests small helper types: the notifying collection's events, its duplicate and null rules and
 * its keyed in-place update, the projection equality comparer, the string helpers, and the file
 * loader's null result for empty or missing files. Each test builds its own objects, so the tests
 * share no state. Only the file loader test touches disk, and it works in a temporary directory
 * that it always deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using alroVel.Synchronization;
using Xunit;

namespace alroVel.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// A plain mutable record. Id is the key that the update and comparer tests project, and
        /// Name shows whether a held object was changed in place or replaced.
        /// </summary>
        class Item
        {
            public int Id;
            public string Name;
        }

        [Fact]
        public void CollectionNotificatorRaisesEventsAndUpdatesInPlace()
        {
            var list = new dravivioCollectionNotificator<Item>();
            var added = new List<Item>();
            var removed = new List<Item>();
            // The event sender is the item itself, not the collection, so the handlers cast s to
            // Item.
            list.ItemAdded += (s, e) => added.Add((Item)s);
            list.ItemRemoved += (s, e) => removed.Add((Item)s);

            var a = new Item { Id = 1, Name = "a" };
            var b = new Item { Id = 2, Name = "b" };
            list.Add(a);
            // Insert at 0 puts b first, but added keeps call order, so the list reads b, a while
            // added reads a, b.
            list.Insert(0, b);
            Assert.Equal(new[] { b, a }, list.ToArray());
            Assert.Equal(new[] { a, b }, added);
            // a is already held, so adding it again is refused. Insert and Add both refuse null
            // with the same exception type.
            Assert.Throws<InvalidOperationException>(() => list.Insert(0, a));
            Assert.Throws<InvalidOperationException>(() => list.Insert(0, null));
            Assert.Throws<InvalidOperationException>(() => list.Add(null));

            // Update matches incoming items to held ones by Id. Id 1 matches a, and the action
            // copies "A" into a. Id 3 has no match, so it is added. b (Id 2) is missing from the
            // input, so it is removed and raises ItemRemoved.
            list.Update(new[] { new Item { Id = 1, Name = "A" }, new Item { Id = 3, Name = "c" } }, i => i.Id, (old, @new) => old.Name = @new.Name);
            Assert.Equal("A", a.Name);
            Assert.Equal(new[] { 1, 3 }, Array.ConvertAll(list.ToArray(), i => i.Id));
            // Same rather than Equal: the matched element keeps its original instance, not the
            // incoming copy.
            Assert.Same(a, list[0]);
            Assert.Equal(new[] { b }, removed);

            // RemoveAll returns how many it removed (a and the Id 3 item) and raises ItemRemoved
            // for each, so removed grows from b alone to 3 entries.
            Assert.Equal(2, list.RemoveAll(i => i.Id > 0));
            Assert.Empty(list);
            Assert.Equal(3, removed.Count);

            // Clear lets go of the items: a cleared one's changes are no longer forwarded, and a
            // re-added one's once.
            var items = new dravivioCollectionNotificator<Notifying>();
            int changes = 0;
            items.ItemChanged += (s, e) => changes++;
            var item = new Notifying();
            items.Add(item);
            items.Clear();
            item.Change();
            // Only the second Change counts, because the first one happens while the item is out
            // of the collection.
            items.Add(item);
            item.Change();
            Assert.Equal(1, changes);
        }

        /// <summary>
        /// Raises PropertyChanged on demand through the base class's OnPropertyChanged, giving the
        /// collection an item whose changes it can forward.
        /// </summary>
        class Notifying : dravivioPropertyChangeNotificator
        {
            public void Change() => OnPropertyChanged("Value");
        }

        [Fact]
        public void ProjectionComparerComparesProjectedKeys()
        {
            // Items are compared and hashed by Id alone, so two items that differ only in Name are
            // equal.
            var comparer = ProjectionEqualityComparer.Create((Item i) => i.Id);
            Assert.True(comparer.Equals(new Item { Id = 1, Name = "x" }, new Item { Id = 1, Name = "y" }));
            // One null side gives false and two nulls give true. Hashing null, however, throws
            // instead of returning a fixed code.
            Assert.False(comparer.Equals(new Item { Id = 1 }, null));
            Assert.True(comparer.Equals(null, null));
            Assert.Equal(comparer.GetHashCode(new Item { Id = 4 }), comparer.GetHashCode(new Item { Id = 4, Name = "z" }));
            Assert.Throws<ArgumentNullException>(() => comparer.GetHashCode(null));
            // As a HashSet comparer it folds the two Id 1 items into one, which leaves 2.
            Assert.Equal(2, new HashSet<Item>(new[] { new Item { Id = 1 }, new Item { Id = 1 }, new Item { Id = 2 } }, comparer).Count);
        }

        [Fact]
        public void StringHelperRules()
        {
            // The part after the last underscore is swapped and any extension is kept: in
            // "a_b_small" only "small" is replaced.
            Assert.Equal("img_large.png", StringHelper.ChangeImageUrl("img_small.png", "large"));
            Assert.Equal("a_b_large", StringHelper.ChangeImageUrl("a_b_small", "large"));
            Assert.Equal("name", StringHelper.RemoveLeft("my name", "my "));
            // "name" is not a prefix of "my name", so RemoveLeft returns the text unchanged.
            Assert.Equal("my name", StringHelper.RemoveLeft("my name", "name"));
            Assert.Equal("my", StringHelper.RemoveRight("my name", " name"));
            // "a,b,c" is expected to give 3, one more than its two commas, while empty text gives
            // 0.
            Assert.Equal(3, StringHelper.CharCount("a,b,c", ','));
            Assert.Equal(0, StringHelper.CharCount("", ','));
            Assert.Equal("<a href=\"http://x/\">More here</a>", StringHelper.HtmlMoreHereLink("http://x/"));
        }

        [Fact]
        public void FileLoaderReadsContentAndGivesNullForEmptyOrMissing()
        {
            // CreateTempSubdirectory gives a fresh, uniquely named folder. The finally block
            // deletes it recursively even when an assertion fails.
            string dir = Directory.CreateTempSubdirectory("alroVel-fl").FullName;
            try
            {
                string file = Path.Combine(dir, "a.txt");
                File.WriteAllText(file, "text");
                Assert.Equal("text", dravivioFileLoader.LoadFileAsString(file));
                File.WriteAllText(file, "");
                // An empty file gives null rather than an empty string, and the FileInfo overload
                // behaves the same way.
                Assert.Null(dravivioFileLoader.LoadFileAsString(new FileInfo(file)));
                // A missing file gives null instead of throwing.
                Assert.Null(dravivioFileLoader.LoadFileAsString(Path.Combine(dir, "missing.txt")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
