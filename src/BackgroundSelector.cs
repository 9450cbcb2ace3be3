/*
    Random Background generator
	--------------------------------------
	This module will create a single randomized background for the game.
	
	This means: a random background texture, random planet favicon, random star color, random position, etc.

	By invoking the randomize(), all background settings will be changed.

*/

using UnityEngine;
using System.Collections.Generic;
using System;
using MiniJSON;

/// <summary>
/// Every setting is kept in a field and pushed into the Parallax scene right away by its apply
/// method, so serialize saves what is on screen.
/// </summary>
public class BackgroundSelector : IModule
{
	// CONSTANTS
	private const int BACKGROUND_COUNT = 5;
	private const float PLANET_SCALE_MIN = 0.6f;
	private const float PLANET_SCALE_MAX = 1.1f;

	private ParadigmObject _for; // Set to a user to be from a user, alliance to be from an alliance
	
	// Current background settings
	private int _background;
	/// <summary>
	/// One index picks entries from LENS_FLARE_COLORS, LENS_FLARE_BRIGHTNESS and PLANET_TINTS
	/// together.
	/// </summary>
	private int _color;
	private bool _flipped;
	/// <summary>
	/// One index picks entries from POSITIONS, LENS_POSITIONS and SUN_ROTATIONS together, so those
	/// three lists must keep the same length.
	/// </summary>
	private int _position;
	private float _scale = 1;
	/// <summary>
	/// Euler angles for the two belt layers, rounded to two decimals when randomized.
	/// </summary>
	private Vector3 _belt1 = Vector3.zero;
	private Vector3 _belt2 = Vector3.zero;

	// For looking up colors
	private static Color[] LENS_FLARE_COLORS = { new Color(1f,.92f,0.86f), new Color(.86f,.96f,1f), new Color(.86f,1f,.89f), new Color(1f,.92f,0.86f), new Color(.86f,.96f,1f), new Color(1f,0.86f,.96f), new Color(.86f,1f,.89f), new Color(.86f,.96f,1f), new Color(.86f, .92f, 1f) };
	private static float[] LENS_FLARE_BRIGHTNESS = { .3f, .35f, .4f, .4f, .35f, .4f, .35f, .3f, .35f };
	private static Color[] PLANET_TINTS = { new Color(1f,.92f,0.86f), new Color(.86f,.96f,1f), new Color(.86f,1f,.89f), new Color(1f,.92f,0.86f), new Color(.86f,.96f,1f), new Color(1f,0.86f,.96f), new Color(.86f,1f,.89f), new Color(.86f,.96f,1f), new Color(.86f, .92f, 1f) };
	/// <summary>
	/// Nine colors. The brightness and tint arrays share this index, so they need at least as many
	/// entries.
	/// </summary>
	private static int COLOR_COUNT = LENS_FLARE_COLORS.Length;

	// For looking up positions
	private static List<Vector3> POSITIONS = new List<Vector3>() {
		new Vector3(1097,-40,2250),
		new Vector3(450,40,2500),
		new Vector3(950,-22,3000),
		new Vector3(-950,-70,2000),
		new Vector3(-500,-500,1350),
		new Vector3(405,-550,1350),
		new Vector3(-585,565,1800),
		new Vector3(-1050,130,4100),
		new Vector3(960,328,4100),
		new Vector3(-540,20,1700)};

	private static List<Vector3> LENS_POSITIONS = new List<Vector3>() {
		new Vector3(711,677,4382),
		new Vector3(-479,536,4382),
		new Vector3(-862,500,4382),
		new Vector3(-718,785,4382),
		new Vector3(1700,377,4382),
		new Vector3(-450,-67,4382),
		new Vector3(1232,-247,4382),
		new Vector3(1232,628,4382),
		new Vector3(221,628,4382),
		new Vector3(600,643,4832)
	};

	private static List<Vector3> SUN_ROTATIONS = new List<Vector3>() {
		new Vector3(47,60,-160),	
		new Vector3(21,-28,-85),	
		new Vector3(18,66,-90),	
		new Vector3(36,-100,-20),	
		new Vector3(15,-50,-3),	
		new Vector3(75,130,-3),	
		new Vector3(-10,-88,0),	
		new Vector3(25,-76,155),	
		new Vector3(34,50,-7),	
		new Vector3(50,-50,-8)
	};

	/// <summary>
	/// Inclusive bounds for each axis. Random belts are picked inside them, and deserialize rejects
	/// stored belts outside them.
	/// </summary>
	private static Vector3 BELT1_ROT_MIN = new Vector3(50,50,50);
	private static Vector3 BELT1_ROT_MAX = new Vector3(60,60,60);
	private static Vector3 BELT2_ROT_MIN = new Vector3(0,0,0);
	private static Vector3 BELT2_ROT_MAX = new Vector3(180,180,180);

    public BackgroundSelector(ParadigmObject bgFor)
    {
		_for = bgFor;
		// Only the viewer's own background is saved under "user". Other owners are handled in the
		// branches below.
		if (_for == Game.ME)
		{
			// Appending String.Empty turns a null value into empty text. An empty or "0" value
			// counts as nothing stored, so a new background is rolled and saved.
			string str = (_for as User).val("bg") + String.Empty;
			if (str == string.Empty || str == "0")
			{
				randomize();
				Game.CONTROLLER.server.SaveBackground("user", this.serialize());
			}
			else
				this.deserialize(str);
		}
		else if (_for is User)
		{
			string str = (_for as User).val("bg") + String.Empty;
			if (str == string.Empty || str == "0")
			{
				randomize();
				// Another user's missing background is generated here and saved under that user's
				// id.
				Game.CONTROLLER.server.SaveOtherBackground((_for as User).id,this.serialize());
			}
			else
				this.deserialize(str);
		}
		else if (_for is Alliance)
		{
			string str = (_for as Alliance).val("bg") + String.Empty;
			if (str == string.Empty || str == "0")
			{
				randomize();
				// Only the viewer's own alliance is written back. Any other alliance without a
				// stored value gets an unsaved random background each time.
				if (_for == Game.ME.alliance)
					Game.CONTROLLER.server.SaveBackground("alliance",this.serialize());
			}
			else
				this.deserialize(str);
		}
		else
			randomize();

		// Every apply method finds "Parallax" by name, so that object must exist when this runs.
		// The reset comes after all layers are set.
		GameObject.Find("Parallax").GetComponent<Parallaxer>().resetPosition();
    }

    public void start()
    {
        
    }

    public void dispose()
    {
        
    }    

	/// <summary>
	/// Rolls each setting on its own, and each helper applies its result at once.
	/// </summary>
	private void randomize()
	{
		randomBackground();
		randomColor();
		randomFlip();
		randomPosition();
		randomScale();
		randomBelt1();
		randomBelt2();
	}

	/// <summary>
	/// Restores the settings from the JSON keys b, c, f, p, s, b1 and b2. A missing or out-of-range
	/// key is replaced by a random value and makes the result false, so a partly valid string still
	/// gives a complete background. If the string is not a JSON object, config is null and every
	/// setting is rolled.
	/// </summary>
	private bool deserialize(string str)
	{
		bool fullyLoaded = true;
		Dictionary<string, object> config = MiniJSON.Json.Deserialize(str) as Dictionary<string, object>;

		bool background = false;
		if (config != null && config.ContainsKey("b"))
		{
			int bg = Convert.ToInt32(config["b"]);
			// The sprites run from backgrounds_0 to backgrounds_4, so a stored 5 is rolled again.
			if (bg < BACKGROUND_COUNT)
			{
				background = true; _background = bg;
				applyBackground();
			}
		}

		if (background == false)
		{
			fullyLoaded = false;
			randomBackground();
		}

		bool color = false;
		if (config != null && config.ContainsKey("c"))
		{
			int bg = Convert.ToInt32(config["c"]);
			if (bg < COLOR_COUNT)
			{
				color = true; _color = bg;
				applyColor();
			}
		}

		if (color == false)
		{
			fullyLoaded = false;
			randomColor();
		}

		// Unlike the other keys, a missing flip leaves fullyLoaded true and _flipped unchanged.
		// Any value other than 1 means not flipped.
		if (config != null && config.ContainsKey("f"))
		{
			int flip = Convert.ToInt32(config["f"]);
			_flipped = (flip == 1);
			applyFlip();
		}

		bool position = false;
		if (config != null && config.ContainsKey("p"))
		{
			int p = Convert.ToInt32(config["p"]);
			// Checked against POSITIONS.Count. The same index also chooses the lens position and
			// the sun rotation.
			if (p < POSITIONS.Count)
			{
				_position = p; position = true;
				applyPosition();
				applyRotation();
			}
		}

		if (position == false)
		{
			fullyLoaded = false;
			randomPosition();
		}

		bool scale = false;
		if (config != null && config.ContainsKey("s"))
		{
			float s = Convert.ToSingle(config["s"]);
			// The same inclusive 0.6 to 1.1 range that randomScale draws from.
			if (s >= PLANET_SCALE_MIN && s <= PLANET_SCALE_MAX)
			{
				_scale = s; scale = true;
				applyScale();
			}
		}

		if (scale == false)
		{
			fullyLoaded = false;
			randomScale();
		}

		bool belt1 = false;
		if (config != null && config.ContainsKey("b1"))
		{
			// Stored as "x,y,z" text by serialize and parsed back by stov.
			Vector3 v = stov((config["b1"] + String.Empty));
			if (isBetween(v, BELT1_ROT_MIN, BELT1_ROT_MAX))
			{
				_belt1 = v; belt1 = true;
				applyBelt1();
			}
		}

		if (belt1 == false)
		{
			fullyLoaded = false;
			randomBelt1();
		}

		bool belt2 = false;
		if (config != null && config.ContainsKey("b2"))
		{
			Vector3 v = stov((config["b2"] + String.Empty));
			if (isBetween(v, BELT2_ROT_MIN, BELT2_ROT_MAX))
			{
				_belt2 = v; belt2 = true;
				applyBelt2();
			}
		}

		if (belt2 == false)
		{
			fullyLoaded = false;
			randomBelt2();
		}

		return fullyLoaded;
	}

	private string serialize()
	{
		// The output looks like
		// {"b":2,"c":4,"f":1,"p":7,"s":0.85,"b1":"55.12,51.3,58","b2":"..."}, the same keys
		// deserialize reads.
		Dictionary<string, object> result = new Dictionary<string, object>() {
			{"b",_background},
			{"c",_color},
			{"f",_flipped ? 1 : 0},
			{"p",_position},
			{"s",_scale},
			{"b1",_belt1.x + "," + _belt1.y + "," + _belt1.z},
			{"b2",_belt2.x + "," + _belt2.y + "," + _belt2.z}
		};
		return MiniJSON.Json.Serialize(result);
	}

    #region RANDOM
    private void randomBackground()
    {
		// The integer Range excludes its maximum, giving 0 to 4 here.
		_background = UnityEngine.Random.Range(0,BACKGROUND_COUNT);
		applyBackground();
    }

    private void randomColor()
    {
		_color = UnityEngine.Random.Range(0,COLOR_COUNT);
		applyColor();
    }

    private void randomFlip()
    {
		// Range(0,2) returns 0 or 1, so there is an even chance of a flip.
		_flipped = (UnityEngine.Random.Range(0,2) == 1);
		applyFlip();
    }

    private void randomPosition()
    {
		_position = UnityEngine.Random.Range(0,POSITIONS.Count);
		applyPosition();
    }

	private void randomScale()
	{
		// The float Range includes both ends.
		_scale = UnityEngine.Random.Range(PLANET_SCALE_MIN,PLANET_SCALE_MAX);
		applyScale();
	}

	private void randomBelt1()
	{
		_belt1 = between(BELT1_ROT_MIN,BELT1_ROT_MAX);
		applyBelt1();
	}

	private void randomBelt2()
	{
		_belt2 = between(BELT2_ROT_MIN,BELT2_ROT_MAX);
		applyBelt2();
	}
	#endregion

	private Vector3 between(Vector3 v1, Vector3 v2)
	{
		// Each axis is rounded to two decimals. For example, 53.4567 becomes round(5345.67) / 100
		// = 53.46.
		return new Vector3(Mathf.Round(UnityEngine.Random.Range(v1.x,v2.x) * 100) / 100,Mathf.Round(UnityEngine.Random.Range(v1.y,v2.y) * 100) / 100,Mathf.Round(UnityEngine.Random.Range(v1.z,v2.z) * 100) / 100);
	}

	private Vector3 stov(string s)
	{
		// ","[0] is the char ',' that Split takes.
		string[] bits = s.Split(","[0]);
		return new Vector3(Convert.ToSingle(bits[0]),Convert.ToSingle(bits[1]),Convert.ToSingle(bits[2]));
	}

	private bool isBetween(Vector3 v,Vector3 v1, Vector3 v2)
	{
		// Every axis must lie within its bounds, inclusive. (55, 60, 50) passes the belt1 bounds,
		// and (55, 61, 50) does not.
		return (v.x >= v1.x && v.x <= v2.x
			&& v.y >= v1.y && v.y <= v2.y
			&& v.z >= v1.z && v.z <= v2.z);
	}

	/// <summary>
	/// Loads the sprite named "backgrounds_" plus the index, e.g. backgrounds_3, from the
	/// background sheet.
	/// </summary>
	private void applyBackground()
	{
		(GameObject.Find("Parallax").transform.Find("layer_15").Find("layer_15").GetComponent<SpriteRenderer>() as SpriteRenderer).sprite = Helpers.spriteSheetLoad("background/bgTexture/backgrounds","backgrounds_" + _background);
	}

	private void applyFlip()
	{
		Quaternion r = GameObject.Find("Parallax").transform.Find("layer_15").Find("layer_15").transform.localRotation;
		r.z = (_flipped ? 180 : 0);
		GameObject.Find("Parallax").transform.Find("layer_15").Find("layer_15").transform.localRotation = r;
	}

	private void applyColor()
	{
		// For example, _color 4 loads space4 for the sky and planet4 for the planet, with tint,
		// brightness and flare color taken from index 4.
		string n = "space" + _color;
		(GameObject.Find("Parallax").transform.Find("layer_15").Find("layer_15").GetComponent<SpriteRenderer>() as SpriteRenderer).material = Helpers.materialLoad("background/bgShader/" + n);
		n = "planet" + _color;
		(GameObject.Find("Parallax").transform.Find("layer_55").GetComponentInChildren<MeshRenderer>() as MeshRenderer).material = Helpers.materialLoad("background/planetShader/" + n);
		(GameObject.Find("Parallax").transform.Find("layer_55").GetComponentInChildren<SpriteRenderer>() as SpriteRenderer).color = PLANET_TINTS[_color];
		LensFlare l = GameObject.Find("Parallax").transform.Find("layer_17").GetComponentInChildren<LensFlare>();

		// If layer_17 has no LensFlare, only the sky and the planet change.
		if (l != null)
		{
			l.brightness = LENS_FLARE_BRIGHTNESS[_color];
			l.color = LENS_FLARE_COLORS[_color];
		}
	}

	private void applyPosition()
	{
		// The planet sprite and the lens flare are placed from the same index, so they move as a
		// pair.
		Vector3 p = POSITIONS[_position];
		(GameObject.Find("Parallax").transform.Find("layer_55").GetComponentInChildren<SpriteRenderer>() as SpriteRenderer).transform.localPosition = p;
		p = LENS_POSITIONS[_position];		
		GameObject.Find("Parallax").transform.Find("layer_17").Find("lens").transform.localPosition = p;
	}

	private void applyRotation()
	{
		Vector3 p = SUN_ROTATIONS[_position];
		// Sets the world rotation of the object named "Sun" from Euler angles, for the same
		// _position.
		GameObject.Find("Sun").transform.rotation = Quaternion.Euler(new Vector3(p.x,p.y,p.z));
	}

	private void applyScale()
	{
		// Scales all of layer_55 evenly, so the planet mesh and sprite grow together.
		GameObject.Find("Parallax").transform.Find("layer_55").transform.localScale = new Vector3(_scale,_scale,_scale);
	}

	private void applyBelt1()
	{
		// The belt angles are set as local Euler angles on the inner layer_25 object.
		GameObject.Find("Parallax").transform.Find("layer_25").Find("layer_25").transform.localEulerAngles = _belt1;
	}

	private void applyBelt2()
	{
		GameObject.Find("Parallax").transform.Find("layer_50").Find("layer_50").transform.localEulerAngles = _belt2;
	}
}
