/// <summary>
/// Value holder for one ladder standing: rank, score, name, title and whether the row belongs to
/// the local player.
/// </summary>
public class LadderRank {

	public int rank;
	public int score;
	public string name;
	public string title;
	public bool isMe;

	public LadderRank (int rank, int score, string name, string title, bool me) {
		this.rank = rank;
		this.score = score;
		this.name = name;
		this.title = title;
		isMe = me;
	}
}
