/*
 * Tests the SDK's file, list, data-set and engine helpers, each fact writing its own inputs under
 * the test folders before calling a helper and checking its result or the files it leaves. The
 * list fact reuses one folder through a sequence of calls, so its assertions depend on the order
 * they run in. The data-set fact clears the helper's static instance by reflection so that
 * GetInstance builds a new one against this test's cache folder.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;
using ZALRAVIK.SDK.Util;

/// <summary>The SDK's public helpers that the scenes rest on.</summary>
public class SdkHelperTests : SceneTest
{
    [Fact]
    public void FileUtilZipsReadsAndNamesFiles()
    {
        Directory.CreateDirectory(Data);
        string source = Path.Combine(Data, "source.bin");
        // Casting i * 7 to byte wraps modulo 256, so i = 37 gives 259, stored as 3; the values
        // vary through the file, and the round trip has to return every one in place.
        byte[] bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(source, bytes);
        ZalraVikFileUtil.ZipFile(source, Path.Combine(Data, "packed.zip"), "source.bin");
        Assert.True(ZalraVikFileUtil.DecompressFile(Path.Combine(Data, "packed.zip"), Path.Combine(Data, "unpacked.bin")));
        // A missing archive makes DecompressFile return false instead of throwing, so callers
        // branch on the bool.
        Assert.False(ZalraVikFileUtil.DecompressFile(Path.Combine(Data, "missing.zip"), Path.Combine(Data, "none.bin")));
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Data, "unpacked.bin")));

        File.WriteAllText(Path.Combine(Data, "lines.txt"), "ab\ncd\nef\n");
        // ReadFile joins the lines without their newlines, so "ab\ncd\nef\n" comes back as
        // "abcdef"; a missing file gives null, not an empty string.
        Assert.Equal("abcdef", ZalraVikFileUtil.ReadFile(Data, "lines.txt"));
        Assert.Null(ZalraVikFileUtil.ReadFile(Data, "missing.txt"));

        Assert.Equal("Tree", ZalraVikFileUtil.getPrefabName("Assets/Models/Tree.prefab"));
        // Without a folder separator in the path, getPrefabName returns an empty string rather
        // than the bare name.
        Assert.Equal("", ZalraVikFileUtil.getPrefabName("Tree.prefab"));
        Assert.Equal("8", ZalraVikFileUtil.getPlatformName());
        Assert.Equal(Application.persistentDataPath, ZalraVikFileUtil.getCloudResourcePath());
    }

    [Fact]
    public void ListEntriesDecideWhatToFetchAgain()
    {
        string folder = Path.Combine(Data, "lists");
        // needUpdate is true while the list file holds no entry for this key with this value,
        // including before the file exists at all.
        Assert.True(ZalraVikUtils.needUpdate("t1", "v1", folder, "list.txt"));
        Assert.True(ZalraVikUtils.updateList("t1", "v1", folder, "list.txt"));
        Assert.False(ZalraVikUtils.needUpdate("t1", "v1", folder, "list.txt"));
        // A changed value, a different key or a different list file each count as needing an
        // update.
        Assert.True(ZalraVikUtils.needUpdate("t1", "v2", folder, "list.txt"));
        Assert.True(ZalraVikUtils.needUpdate("t2", "v1", folder, "list.txt"));
        Assert.True(ZalraVikUtils.needUpdate("t1", "v1", folder, "other.txt"));

        ZalraVikUtils.updateList("t2", "x", folder, "list.txt");
        // Updating an existing key leaves one entry for it, now placed after t2 with the new
        // value, so the list holds two entries, not three.
        ZalraVikUtils.updateList("t1", "v2", folder, "list.txt");
        // The list is JSON with a "hiarlist" array of objects carrying key and value, the same
        // shape the video scene writes.
        JSONArray list = JSONNode.LoadFromFile(Path.Combine(folder, "list.txt"))["hiarlist"].AsArray;
        Assert.Equal(2, list.Count);
        Assert.Equal(new[] { "t2:x", "t1:v2" }, new[] { list[0]["key"] + ":" + list[0]["value"], list[1]["key"] + ":" + list[1]["value"] });
        Assert.False(ZalraVikUtils.needUpdate("t1", "v2", folder, "list.txt"));
    }

    [Fact]
    public void DataSetHelperLoadsSetsWithTheirFolderAndDbFiles()
    {
        // StreamingAssets is an address here, so the sets are read from <cache>/ZalraVik. The helper
        // is a singleton that fixes its folder when made: make it again for this test's folders.
        typeof(LoadDataSetHelper).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        string root = Path.Combine(Host.TemporaryCachePath, "ZalraVik");
        Directory.CreateDirectory(Path.Combine(root, "cards"));
        string items = "<KeyItemList><KeyItem name=\"a\" width=\"640\" height=\"480\" extName=\"jpg\"/><KeyItem name=\"b\" width=\"1\" height=\"1\" extName=\"png\"/></KeyItemList>";
        File.WriteAllText(Path.Combine(root, "cards.xml"), items);
        // lonely.xml has no matching folder, so no set is made for it.
        File.WriteAllText(Path.Combine(root, "lonely.xml"), items);
        // Only item a has a .db file in the set's folder, so b is dropped even though its XML
        // entry is complete.
        File.WriteAllText(Path.Combine(root, "cards", "a.db"), "");

        LoadDataSetHelper helper = LoadDataSetHelper.GetInstance();
        helper.LoadData();
        // The default set always comes first, followed by each XML file that has a folder of the
        // same name.
        Assert.Equal(new[] { LoadDataSetHelper.DefaultInfo, "cards" }, helper.DataSet.Keys.ToArray());
        TargetInfo a = Assert.Single(helper.DataSet["cards"]);
        Assert.Equal(("a", "jpg"), (a.name, a.extension));
        // Pixel sizes are divided by 100: 640 x 480 becomes 6.4 x 4.8.
        Assert.Equal(6.4f, a.width, 4);
        Assert.Equal(4.8f, a.height, 4);
    }

    [Fact]
    public void EngineSwitchesReachThePluginAndTheCloudStep()
    {
        Host.LoadScene("ufo");
        Frames(2);
        // The engine behaviour sits on the scene's camera object and is used through its engine
        // type.
        ZalraVikEngine engine = Find<ZalraVikEngineMonoBehaviour>("ZalraVikCamera");
        engine.SetMultiMode(true);
        // SetMultiMode goes straight through to the plugin, whose own getter reads it back.
        Assert.True(ZalraVikPlugin.zalravikGetNFTMultiMode());
        engine.SetMultiMode(false);
        Assert.False(ZalraVikPlugin.zalravikGetNFTMultiMode());

        engine.useZalraVikCloudReco(true);
        Frames(3);
        // With cloud recognition on, its step runs once per frame, so three frames give a count of
        // 3.
        Assert.Equal(3, engine.cloudReco.count);
        engine.useZalraVikCloudReco(false);
        Frames(3);
        // After it is switched off the count stays at 3 over further frames, so the step no longer
        // runs.
        Assert.Equal(3, engine.cloudReco.count);
    }
}
