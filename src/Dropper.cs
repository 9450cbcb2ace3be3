/*
 * Wraps a serialized JSON array of reward entries, each a dictionary keyed by "type", "subtype",
 * "amount" and optionally "icon", and answers display and counting questions about them. Both
 * constructors parse the text with MiniJSON and then fetch the scene object named "Socket", which
 * supplies every atlas handed out here. selectAtlasAndSprite, firstArt and getImage turn an
 * entry's type and subtype into sprite names by looking rows up in TypeSelect tables. The amount
 * helpers and itemSlotsNeeded read the "amount" values, which the second constructor may have
 * already rewritten.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class which represents an 'artifact' that a player can receive from the server, most often seen as tool tip
/// rewards for challenges and daily tasks. Also used for reward screens and other purposes.
/// </summary>
public class Dropper
{
    /// <summary>
    /// Null when the text does not deserialize to a list, in which case every indexed access below
    /// throws.
    /// </summary>
    private List<object> _parsed;
    private String originalString;
    private Socket socket;
    
    /// <summary>
    /// Construct a new dropper from its serialized list of rewards.
    /// </summary>
    /// <param name="ml">The serialized object with its attribute</param>
	public Dropper(String ml){
        originalString = ml;
        _parsed = MiniJSON.Json.Deserialize(ml) as List<object>;
        socket = GameObject.Find("Socket").GetComponent<Socket>();
    }
    /// <summary>
    /// Construct a new dropper, evaluating every amount that is not a plain integer as a function of the iteration.
    /// </summary>
    /// <param name="ml">The serialized object with its attribute</param>
    /// <param name="amountIteration">The number of times we have iterated though</param>
    public Dropper(String ml, int amountIteration){
        originalString = ml;
        _parsed = MiniJSON.Json.Deserialize(ml) as List<object>;
		// Runs after _parsed is assigned because this[i] reads it; socket is only set once the
		// loop finishes.
		for (int i=0;i<_parsed.Count;i++)
        {
			int x;
			// Concatenating with string.Empty turns any amount into text; an entry without
			// "amount" throws KeyNotFoundException here.
			string tempAmount = this[i]["amount"] + string.Empty;
			// Only whole-number text is kept as is: "5" stays, but "2.5" fails int.TryParse and is
			// passed to Functions.run with the iteration as its single argument, its result stored
			// back as a string.
			if(!int.TryParse(tempAmount, out x)) {
				this[i]["amount"] = Functions.run(tempAmount, new System.Object[]{amountIteration}).ToString() ;
        	
			}
		}
        socket = GameObject.Find("Socket").GetComponent<Socket>();
    }
    
    /// <summary>
    /// Get the element at a specific index. This element has the form of a key - value pair with the attributes
    /// and their corresponding values
    /// </summary>
    /// <param name="i">index of the element</param>
    public Dictionary<string, object> this[int i]{
        get{
            // Yields null when the element is not a string-keyed dictionary, so callers that index
            // the result then throw.
            return _parsed[i] as Dictionary<string,object>;
        }
    }
    public List<object> list{
        get{
            return _parsed;
        }
    }
    public UIAtlas getUIAtlas(){
        return socket.AtlasUI;
    }
    public UIAtlas getFlatAtlas(){
        return socket.AtlasFlats;
    }
    public object[] atlasAndSprite{
        get{
            return selectAtlasAndSprite(0);
        }
    }
    public object[] selectAtlasAndSprite(int num){
        object[] result = new object[2];
        // A missing subtype defaults to 1, so a "drop" entry without one resolves to drop_sets row
        // 1.
        int subtype = this[num].ContainsKey("subtype") ? Convert.ToInt32(this[num]["subtype"]) : 1;
 
        // An explicit icon wins over the type lookup and is read as a two-item list of atlas name
        // then sprite name.
        if (this[num].ContainsKey("icon")){
            String atlasName = (this[num]["icon"] as List<object>)[0].ToString();
            result[0] = getAtlasByName(atlasName);
            result[1] = (this[num]["icon"] as List<object>)[1];
        }
        else if (this[num]["type"] as String == "drop"){
            String sprite = TypeSelect.select("drop_sets",subtype)["image"] as String;
            result[0] = getFlatAtlas();
            result[1] = sprite;
        }else if (this[num]["type"] as String == "currency"){
            string icon = TypeSelect.select("currencies",subtype)["icon"] as String;
            // Currency sprites live on the UI atlas except the prestigeToken icon, which is drawn
            // from atlas2.
            result[0] = icon == "prestigeToken" ? getAtlasByName("atlas2") : getUIAtlas();
            result[1] = icon;
        }else if (this[num]["type"] as String == "interceptor"){
            String sprite = TypeSelect.select("interceptors",subtype)["flat"] as String;
            result[0] = getFlatAtlas();
            result[1] = sprite;
        }else if (this[num]["type"] as String == "ship"){
            String sprite = TypeSelect.select("ships",subtype)["flat"] as String;
            result[0] = getFlatAtlas();
            result[1] = sprite;
        }else if (this[num]["type"] as String == "badge"){
            String sprite = TypeSelect.select("captain_badges",subtype)["flat"] as String;
            result[0] = getFlatAtlas();
            result[1] = sprite;
        }else if (this[num]["type"] as String == "xp" || this[num]["type"] as String == "xpcard" || this[num]["type"] as String == "xp_cards"){
            String sprite = TypeSelect.select("xp_cards",subtype)["flat"] as String;
            result[0] = getFlatAtlas();
            result[1] = sprite;
        }else if (this[num]["type"] as String == "title" || this[num]["type"] as String == "titles"){
            result[0] = getUIAtlas();
            result[1] = "crown";
        }else {
            result[0] = getUIAtlas();
            result[1] = "mysteryCommon";
        }
        return result;
    }
	
    /// <summary>
    /// Maps icon atlas names to Socket atlases; any name not matched here resolves to the UI atlas.
    /// </summary>
    private UIAtlas getAtlasByName(string name){
        if (name == "flats"){
            return getFlatAtlas();
        }
        if (name == "atlas2"){
            return socket.Atlas2;
        }
        if (name == "abilityIconsAtlas"){
            return socket.AtlasAbilityIcons;
        }
        if (name == "crewImages"){
            return socket.AtlasCrew;
        }
        else if (name == "allianceAtlas") {
            return socket.AtlasAlliance;
        }
        return getUIAtlas();
    }
    public String[] firstArt{
        get{
            String[] result = new string[2];
            // Unlike selectAtlasAndSprite this requires a subtype and throws without one;
            // result[0] is never assigned, and result[1] stays null for types other than the five
            // handled.
            int subtype = Convert.ToInt32(this[0]["subtype"]);
            if (this[0]["type"] as String == "drop"){
                String sprite = TypeSelect.select("drop_sets",subtype)["image"] as String;
                result[1] = sprite;
            }else if (this[0]["type"] as String == "currency"){
                String sprite = TypeSelect.select("currencies",subtype)["icon"] as String;
                result[1] = sprite;
            }else if (this[0]["type"] as String == "interceptor"){
                String sprite = TypeSelect.select("interceptors",subtype)["flat"] as String;
                result[1] = sprite;
            }else if (this[0]["type"] as String == "ship"){
                String sprite = TypeSelect.select("ships",subtype)["flat"] as String;
                result[1] = sprite;
            }else if (this[0]["type"] as String == "badge"){
                String sprite = TypeSelect.select("captain_badges",subtype)["flat"] as String;
                result[1] = sprite;
            }
            return result;
        }
    }
    public int getSubtype(int num){
        return Convert.ToInt32(this[num]["subtype"]);
    }
    public String getType(int num){
        return Convert.ToString(this[num]["type"]);
    }
    public String getAmountString(int num){
        // An amount of "*" is shown as a top-up instead of a count.
        if (Convert.ToString(this[num]["amount"]).Equals("*"))
            return "Top Up";
        // Fractions are floored for display, so an amount of 2.7 becomes "x2".
        return "x"+Convert.ToInt32(Math.Floor(Convert.ToSingle(this[num]["amount"])));
    }
    public int getAmount(int num){
        // A missing amount counts as 1 here, whereas getAmountString and getAmountFunction throw
        // in that case.
        if (!this[num].ContainsKey("amount")) return 1;
        return Convert.ToInt32(Math.Floor(Convert.ToSingle(this[num]["amount"]))) ;
    }
    public String getAmountFunction(int num){
    
        return this[num]["amount"].ToString();

    }
    public String getImage(int num){
        if (this[num]["type"] as String == "drop"){
            return TypeSelect.select("drop_sets",Convert.ToInt32(this[num]["subtype"]))["image"] as String;
        }else if (this[num]["type"] as String == "currency"){
            return TypeSelect.select("currencies",Convert.ToInt32(this[num]["subtype"]))["icon"] as String;
        }
        // Only drop and currency entries have a looked-up image; every other type gets "icon".
        return "icon";
    }
    /// <summary>
    /// Sums the inventory slots the rewards would take; entry types not listed below, such as
    /// currency, add nothing.
    /// </summary>
    public int itemSlotsNeeded{
        get{
            int result = 0;
            foreach (object _o in _parsed){
                Dictionary<string,object> o = _o as Dictionary<string,object>;
                string type = (o["type"] as String);
                if (type == "drop"){
                    int subtype = Convert.ToInt32(o["subtype"]);
                    JSONContainer ml = new JSONContainer(TypeSelect.select("drop_sets",subtype).getString("drop_ml",false));
                    // A drop costs its amount once per item in its set's drop_ml that is not a
                    // schematic or ore source: amount 3 with four items, one of them a schematic,
                    // adds 9.
                    for (int i=0;i<ml.numberOfElements;i++){
                        string itemType = ml[i].getValue<string>("type");
                        if (itemType != "schematic" && itemType != "oreSource"){
                            result += Convert.ToInt32(o["amount"]);
                        }
                    }
                }else if (type == "ship" || type == "interceptor" || type == "badge" || type == "xp" || type == "interceptors" || type == "int" || type == "ships"){
                    result += Convert.ToInt32(o["amount"]);
                }
            }
            return result;
        }
    }
    
    /// <summary>
    /// Counts the entries one by one; the result equals _parsed.Count.
    /// </summary>
    public int totalRewards {
        get {
            int sum = 0;
            foreach (object o in _parsed) {
                sum++;
            }
            return sum;
        }
    }
}
