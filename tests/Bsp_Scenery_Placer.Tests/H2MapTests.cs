/*
 * Tests Halo2Map directly against the small map that TestMap writes, each test loading its own
 * copy through Load. They check what loading reads from the header, index and path table, how tag
 * paths are added to a list box, how string IDs are looked up, and what a scan of tag "a\one"
 * collects and shows by kind.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using LoadHalo2MapC;
using Xunit;

namespace Bsp_Scenery_Placer.Tests
{
    public class H2MapTests
    {
        static H2Map.Halo2Map Load()
        {
            H2Map.Halo2Map map = new H2Map.Halo2Map();
            map.MapLocation = TestMap.Write();
            map.LoadH2Map();
            return map;
        }

        [Fact]
        public void LoadH2MapReadsNameTagsMovedMetaOffsetsAndPaths()
        {
            H2Map.Halo2Map map = Load();
            Assert.True(map.MapLoaded);
            Assert.Equal("test", map.mapName);
            Assert.Equal(0x10000, map.mapMagic);
            // The tag arrays are read from index 1 up, like the scan arrays below. The file stores
            // each class reversed ("mtib"), so these values show that the loader turns it round.
            Assert.Equal(new[] { "bitm", "bitm", "shad" }, map.H2Tag.Skip(1).Select(t => t.TagClass));
            Assert.Equal(new long[] { 0x10001, 0x10002, 0x10003 }, map.H2Tag.Skip(1).Select(t => t.TagID));
            // The file holds 0x10400, 0x10430 and 0x10440; each less mapMagic 0x10000 gives these
            // offsets.
            Assert.Equal(new long[] { 0x400, 0x430, 0x440 }, map.H2Tag.Skip(1).Select(t => t.MetaOffset));
            Assert.Equal(new[] { "a\\one", "a\\two", "b\\three" }, map.H2Tag.Skip(1).Select(t => t.TagPath));
        }

        [Fact]
        public void LoadIntoListBoxAppendsAllPathsOrOneClass()
        {
            H2Map.Halo2Map map = Load();
            ListBox list = new ListBox();
            map.LoadIntoListBox(list, new ProgressBar(), "");
            map.LoadIntoListBox(list, new ProgressBar(), "shad");
            // The first call adds all three paths and the second adds shad's one path after them,
            // so "b\three" appears twice.
            Assert.Equal(new[] { "a\\one", "a\\two", "b\\three", "b\\three" }, list.Items.Cast<string>());
        }

        [Fact]
        public void FindStringIdNameReadsTwentyFourBytesFromEitherSet()
        {
            H2Map.Halo2Map map = Load();
            // The whole 24-byte slot comes back, NUL padding included. String ID 4 is read from
            // the other set.
            Assert.Equal("weapon".PadRight(24, '\0'), map.FindStringIdName(0));
            Assert.Equal("shotgun".PadRight(24, '\0'), map.FindStringIdName(4));
        }

        [Fact]
        public void ScanFindsDependenciesLoneIdsAndReflexives()
        {
            H2Map.Halo2Map map = Load();
            // A path that matches no tag gives index 0.
            Assert.Equal(0, map.FindTagIndexByPath("missing"));
            map.ScanDependancysLoneIDsAndReflexives(map.FindTagIndexByPath("a\\one"));

            Assert.Equal(2, map.H2DependancyCount);
            Assert.Equal(new[] { 0x400L, 0x408L }, new[] { map.H2Dependancy[1].OffsetFound, map.H2Dependancy[2].OffsetFound });
            Assert.Equal(new[] { "a\\two", "Null" }, new[] { map.H2Dependancy[1].TagPath, map.H2Dependancy[2].TagPath });
            // A dependency with ID -1 is named "Null".
            Assert.Equal(-1, map.H2Dependancy[2].TagID);
            Assert.Equal(1, map.H2LoneIDCount);
            Assert.Equal(0x418, map.H2LoneID[1].OffsetFound);
            Assert.Equal(1, map.H2ReflexiveCount);
            // The reflexive's pointer 0x10420 less mapMagic gives the translation 0x420.
            Assert.Equal(0x410, map.H2Reflexive[1].Location);
            Assert.Equal(2, map.H2Reflexive[1].ChunkCount);
            Assert.Equal(0x420, map.H2Reflexive[1].Translation);

            ListView view = new ListView();
            map.LoadDepLoneIDAndReflexIntoListView(view, new ProgressBar(), 2);
            Assert.Equal(new[] { "shad  -  b\\three" }, view.Items.Cast<ListViewItem>().Select(i => i.Text));
            // Kind 4 matches nothing, and the item from the call before is gone, so each call
            // empties the view first.
            map.LoadDepLoneIDAndReflexIntoListView(view, new ProgressBar(), 4);
            Assert.Empty(view.Items);
        }

        [Fact]
        public void ResourceManagerFindsTheEmbeddedResourceSet()
        {
            // tryParents is false, so this passes only if resources for the invariant culture are
            // embedded in the assembly itself.
            Assert.NotNull(Properties.Resources.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false));
        }
    }
}
