/*
 * Builds LadderContents from a server response in two passes. First, each entry of "ins" is
 * grouped by its meta object_id. Entries with a "prize" append one prize and its rank bounds to
 * three parallel lists, and other entries with a "name_id" record that value. Then each entry of
 * "ladders" collects these lists and values by its id, along with its start and end times.
 */
using System;
using System.Collections.Generic;

public class LadderParser {

	List<LadderContents> _ladders;

	public List <LadderContents> list {
		get {
			return _ladders;
		}
	}

	public LadderContents this[int index] {
		get{ return _ladders[index];}
	}

	public int numLadders {
		get { return _ladders.Count; }
	}

	public LadderParser (ServerRequest r) {
		Dictionary <string, object> serverResponse = r.parsed;
		Dictionary<int, List<string>> droplistData = new Dictionary<int, List<string>> ();
		Dictionary<int, List<int>> rankStartData = new Dictionary<int, List<int>>();
		Dictionary<int, List<int>> rankEndData = new Dictionary<int, List<int>>();
		Dictionary<int, int> nameTable = new Dictionary<int, int> ();
		
		List <object> instances = serverResponse ["ins"] as List<object>;
		
		foreach (Dictionary<string, object> instance in instances) {
			Dictionary<string, object> data = instance ["data"] as Dictionary<string, object>;
			int id = Convert.ToInt32((instance ["meta"] as Dictionary<string, object>)["object_id"]);
			if (data.ContainsKey("prize")) {
				string dropListMl = data["prize"].ToString();
				object rankStart = 0;
				object rankEnd = 0;
				// When rank_start or rank_end is absent, TryGetValue leaves null and
				// Convert.ToInt32(null) gives 0, so the bound defaults to 0.
				data.TryGetValue("rank_start",out rankStart);
				data.TryGetValue("rank_end",out rankEnd);
				if(!droplistData.ContainsKey(id)){
					List<string> dropMls = new List<string>();
					dropMls.Add(dropListMl);
					droplistData.Add(id, dropMls);

					List<int> rankStarts = new List<int>();
					rankStarts.Add(Convert.ToInt32(rankStart));
					rankStartData.Add(id, rankStarts);

					List<int> rankEnds = new List<int>();
					rankEnds.Add(Convert.ToInt32(rankEnd));
					rankEndData.Add(id, rankEnds);
				} else {
					droplistData[id].Add(dropListMl);
					rankStartData[id].Add(Convert.ToInt32(rankStart));
					rankEndData[id].Add(Convert.ToInt32(rankEnd));
				}
			} else if (data.ContainsKey("name_id")) {
				// Add throws if one object_id carries name_id twice.
				nameTable.Add(id, Convert.ToInt32(data["name_id"]));
			}

		}
		List<object> ladders = serverResponse ["ladders"] as List<object>;
		_ladders = new List<LadderContents> ();
		foreach (Dictionary<string, object> ladder in ladders) {
			int id = Convert.ToInt32(ladder["id"]);
			// Each ladder id needs a name_id entry and at least one prize entry, or the dictionary
			// lookups throw KeyNotFoundException.
			LadderContents lc = new LadderContents(id, nameTable[id], droplistData[id], rankStartData[id], rankEndData[id], Convert.ToInt32(ladder["start_time"]), Convert.ToInt32(ladder["end_time"]));
			_ladders.Add (lc);
		}
	}

}
