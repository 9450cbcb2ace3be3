/*
 * Holds one ladder's data as built by LadderParser. dropMls, rankStarts and rankEnds are parallel
 * lists, where entry i gives one prize and the rank range it covers.
 */
using System.Collections.Generic;

public class LadderContents {
	public List<string> dropMls;
	public List<int> rankStarts;
	public List<int> rankEnds;
	public int startTime;
	public int endTime;
	public int id;
	public int typeId;

	public LadderContents(int id, int typeId, List<string> drops, List<int> rankStarts, List<int> rankEnds, int ladderStart, int ladderEnd) {
		this.dropMls = drops;
		this.rankStarts = rankStarts;
		this.rankEnds = rankEnds;
		this.startTime = ladderStart;
		this.endTime = ladderEnd;
		this.id = id;
		this.typeId = typeId;
	}
}
