/*
 * Tests for the data model. TypeTable static tables are written to the PlayerPrefs cache, read
 * back and queried. Paradigm objects hold row sets that raise events around each update and
 * delete, answer queries and sorts, and are replaced by deserialize or patched by apply. Each
 * instance points PlayerPrefs at a fresh temporary file and turns SEND_EVENTS on, since one test
 * turns it off partway through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using Xunit;

public class ModelTests
{
    public ModelTests()
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "model-tests-" + Guid.NewGuid() + ".json");
        Paradigm.SEND_EVENTS = true;
    }

    private static Dictionary<string, object> Row(params object[] pairs)
    {
        Dictionary<string, object> row = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            row[(string)pairs[i]] = pairs[i + 1];
        }
        return row;
    }

    /// <summary>
    /// Builds the selector row that update and delete take to find a row by its key.
    /// </summary>
    private static Dictionary<string, object> Key(string key)
    {
        return Row("key", key);
    }

    [Fact]
    public void TypeTableRoundTripsThroughThePrefsCacheAndAnswersQueries()
    {
        Dictionary<string, object> rows = new Dictionary<string, object>();
        rows["1"] = Row("id", 1L, "name", "scout", "cost", 30L, "status", "active");
        rows["2"] = Row("id", 2L, "name", "frigate", "cost", 10L, "status", "retired");
        rows["3"] = Row("id", 3L, "name", "cruiser", "cost", 20L, "status", "active");
        // writeToCache stores the rows together with hash "h1"; the constructor that takes only a
        // name reads them back.
        new TypeTable("ships", rows).writeToCache("h1");

        TypeTable cached = new TypeTable("ships");
        Assert.Equal("h1", cached.hash);
        Assert.Equal(3, cached.getCount());
        Assert.Equal("frigate", cached[2].getString("name", false));
        // Ascending by cost: 10, 20, 30.
        Assert.Equal(new[] { "frigate", "cruiser", "scout" }, cached.sort("cost").ConvertAll(r => (string)r["name"]));
        // Descending gives 30, 20, 10, and the filter drops the retired frigate.
        Assert.Equal(new[] { "scout", "cruiser" }, cached.sort("cost", true).FindAll(r => (string)r["status"] == "active").ConvertAll(r => (string)r["name"]));
        Assert.Equal(2, cached.where("status", "active").getCount());
        Assert.Equal(1, cached.where("status", "active", "!=").getCount());
        // Costs 30 and 20 satisfy >= 20.
        Assert.Equal(2, cached.where("cost", 20, ">=").getCount());
        // TypeTable's integer where does not take "==".
        Assert.Equal(0, cached.where("cost", 20, "==").getCount());
        Assert.Equal(30f, cached.max("cost"));

        TypeSelect.register("ships", cached);
        // A miss in the strings gives the raw column value.
        Assert.Equal("cruiser", TypeSelect.select("ships", 3).getString("name"));
    }

    [Fact]
    public void TypeTableWithoutHashOrWithBrokenDataLoadsEmpty()
    {
        // A hash is cached but its data is not valid JSON, so the table loads with no rows and an
        // empty hash.
        PlayerPrefs.SetString("broken_hash", "h");
        PlayerPrefs.SetString("broken_data", "{not json");
        TypeTable broken = new TypeTable("broken");
        Assert.Equal(0, broken.getCount());
        Assert.Equal(string.Empty, broken.hash);
        Assert.Null(new TypeTable("never_cached").first());
    }

    [Fact]
    public void RowSetUpdateAndDeleteRaiseTheirEventsInOrder()
    {
        ParadigmObject user = new Paradigm().get("7", "user");
        ParadigmRowSet ships = user["ships"];
        List<string> seen = new List<string>();
        ships.BEFORE_UPDATE += (s, e) => seen.Add("before_update:" + (e.row == null ? "new" : e.row.getString("hp")));
        ships.BEFORE_ADD += (s, e) => seen.Add("before_add");
        ships.ADD += (s, e) => seen.Add("add:" + e.row.getString("hp"));
        ships.UPDATE += (s, e) => seen.Add("update:" + e.row.getString("hp"));
        ships.BEFORE_DELETE += (s, e) => seen.Add("before_delete:" + ships.count);
        ships.DELETE += (s, e) => seen.Add("delete:" + ships.count + ":" + e.row.getString("hp"));

        // The first update creates row 5: before_update sees no row, then before_add, add and
        // update each see hp 10.
        user.update(Row("row_set", "ships", "key", "5"), Row("id", 5L, "hp", 10L));
        ships.update(Key("5"), Row("hp", 4L));
        ParadigmRow row = ships[5];
        int rowUpdates = 0;
        // Subscribed after the second update, so this handler counts only the third.
        row.UPDATE += (s, e) => rowUpdates++;
        ships.update(Key("5"), Row("hp", 3L));
        ships.delete(Key("5"));
        // The delete handlers run before and after removal, as the counts 1 and 0 show; deleting
        // the missing key a second time raises nothing.
        ships.delete(Key("5"));

        Assert.Equal(new[] {
            "before_update:new", "before_add", "add:10", "update:10",
            "before_update:10", "update:4",
            "before_update:4", "update:3",
            "before_delete:1", "delete:0:3" }, seen);
        Assert.Equal(1, rowUpdates);
        // Updates merge columns, so id 5 survives updates that sent only hp.
        Assert.Equal(5, row.getInt("id"));

        seen.Clear();
        // With events off no handler runs, yet the update and delete still apply and the set ends
        // empty.
        Paradigm.SEND_EVENTS = false;
        ships.update(Key("6"), Row("hp", 1L));
        ships.delete(Key("6"));
        Paradigm.SEND_EVENTS = true;
        Assert.Empty(seen);
        Assert.Equal(0, ships.count);
    }

    [Fact]
    public void RowSetQueries()
    {
        ParadigmRowSet fleets = new Paradigm().get("1", "user")["fleets"];
        fleets.update(Key("1"), Row("id", 1L, "power", 2.9, "name", "a"));
        fleets.update(Key("2"), Row("id", 2L, "power", 7L, "name", "b"));
        fleets.update(Key("3"), Row("id", 3L, "power", -4L, "name", "c"));

        // The double 2.9 and the long 7 both pass > 2.
        Assert.Equal(2, fleets.where("power", 2, ">").count);
        Assert.Equal(0, fleets.where("id", 2, "~").count);
        Assert.Equal(2, fleets.where("name", "b", "!=").count);
        // ">" on a string column matches nothing.
        Assert.Equal(0, fleets.where("name", "b", ">").count);
        // Ascending by power: -4, 2.9, 7.
        Assert.Equal(new[] { "c", "a", "b" }, fleets.sort("power").ConvertAll(r => r.getString("name")));
        Assert.Equal(new[] { "b", "a", "c" }, fleets.sort("power", true).ConvertAll(r => r.getString("name")));
        Assert.Equal(7f, fleets.max("power"));
        // next() from the row inserted last returns the first row.
        Assert.Equal("a", fleets[3].next().getString("name"));
        Assert.Equal("a", fleets.first().getString("name"));
    }

    [Fact]
    public void DeserializedObjectReachesItsRows()
    {
        Paradigm model = new Paradigm();
        ParadigmRowSet crew = model.get("42", "user")["crew"];
        crew.update(Key("9"), Row("id", 9L, "name", "old"));
        int added = 0;
        crew.ADD += (s, e) => added++;

        string json = Json.Serialize(Row("type", "user", "id", "42", "data",
            Row("crew", Row("1", Row("id", 1L, "name", "ada"), "2", Row("id", 2L, "name", "bo")))));
        // Deserializing with true replaces the crew in the same row set instance: row 9 is dropped
        // and ADD fires once for each of the two new rows.
        model.deserialze(json, true);

        Assert.Same(crew, model.get("42", "user")["crew"]);
        Assert.Equal(2, crew.count);
        Assert.Null(crew[9]);
        Assert.Equal("bo", crew[2].getString("name"));
        Assert.Equal(2, added);

        // An entry with data merges into row 1, keeping its id, and an entry without data deletes
        // row 2.
        model.apply(new List<object> {
            Row("object", "user", "object_id", "42", "row_set", "crew", "key", "1", "data", Row("name", "ada2")),
            Row("object", "user", "object_id", "42", "row_set", "crew", "key", "2") });
        Assert.Equal("ada2", crew[1].getString("name"));
        Assert.Equal(1L, crew[1]["id"]);
        Assert.Null(crew[2]);
    }
}
