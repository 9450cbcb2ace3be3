/*
 * Places a base building at the world position of its grid row, bobs it up and down with a looping
 * HOTween sequence, and in base mode attaches production, extraction, bonus and bar helpers.
 * tapAction reports whether a tap would collect anything. tapThat collects from one ready source,
 * checking the bonus first. OnDestroyCalled runs the base cleanup and then disposes each helper.
 */
using System;
using UnityEngine;
using Holoville.HOTween;

public class BaseModule : BaseItem {

	public ParadigmRow row;

	public float HOVER;

	Sequence _seq;

	PlanetaryExtraction _planetaryExtraction;
	ModuleCBonus _cBonus;
	ModuleCBar _cBar;
	ResourceProduction _rProduction;




	/// <summary>
	/// Hides BaseItem.Start and calls it explicitly, so list and grid registration happen before
	/// the module is positioned.
	/// </summary>
	void Start()
	{
		base.Start();
		gameObject.transform.position = Game.CONTROLLER.context.getModule<BaseArea>().gridToSpace(row);

		// Produces?
		if (Game.CONTROLLER.contextArea.mode == ContextArea.MODE.BASE && Convert.ToInt32(row.type()["produces"]) > 0)
		{
			_rProduction = new ResourceProduction(this);
		}

		// PlanetaryExtraction
		if (Convert.ToInt32(row["type"]) == 6 && Game.CONTROLLER.contextArea.mode == ContextArea.MODE.BASE)
		{
			_planetaryExtraction = new PlanetaryExtraction(this);
		}

		setResource();
		hover();

		// Bonus
		if (Game.CONTROLLER.contextArea.mode == ContextArea.MODE.BASE)
		{
			_cBonus = new ModuleCBonus(this);
			_cBar = new ModuleCBar(this);
		}
	}

	/// <summary>
	/// Picks a resource model from the row type's id. For the five listed ids, the new model takes
	/// the local rotation and scale of the child named "Cold_Matter" and replaces it. Any other id
	/// leaves that child in place.
	/// </summary>
	void setResource()
	{
		int type = Convert.ToInt32(row.type()["id"]);

		GameObject resourceGO = null;

		// Carbon
		if (type == 3)
		{
			resourceGO = Helpers.create("etc/carbon");
        }

		// Omega
		else if (type == 7)
		{
			resourceGO = Helpers.create("etc/omegaMatter");
		}

		// Dark
		else if (type == 8)
		{
			resourceGO = Helpers.create("etc/darkMatter");
		}

		// Prime
		else if (type == 9)
		{
			resourceGO = Helpers.create("etc/primeMatter");
		}

		// Cold
		else if (type == 10)
		{
			resourceGO = Helpers.create("etc/coldMatter");
			
		}

		if (resourceGO != null)
		{
			resourceGO.transform.SetParent(gameObject.transform);

			resourceGO.transform.localPosition = new Vector3(-2f, 13f, -2.9f);

			// Only runs once a model was created, and then needs a "Cold_Matter" child to exist.
			GameObject placeholder = transform.Find("Cold_Matter").gameObject;
			resourceGO.transform.localRotation = placeholder.transform.localRotation;
			resourceGO.transform.localScale = placeholder.transform.localScale;
			Destroy(placeholder);
		}

	}

	//    FLOATING    //

	void hover()
	{
		// HOVER tweens to 4 over 8 seconds, then to -4 over 8 seconds after a 2 second delay, in
		// yoyo loops. Playback starts at a random point up to 16 seconds in, so modules don't bob
		// in step.
		float MAX_VALUE = 8;
		float MIN_VALUE = 4;
		_seq = new Sequence (new SequenceParms().Loops(0, LoopType.Yoyo));
		_seq.Append (HOTween.To (this, MAX_VALUE, new TweenParms().Prop ("HOVER", MIN_VALUE).Ease (EaseType.EaseInOutSine)));
		_seq.Append (HOTween.To (this, MAX_VALUE, new TweenParms().Prop ("HOVER",-MIN_VALUE).Ease (EaseType.EaseInOutSine).Delay (2)));
		_seq.GoToAndPlay (UnityEngine.Random.Range(0f,MAX_VALUE*2));
	}

	/// <summary>
	/// Kills the sequence so the bob stops. This relies on Start having created _seq.
	/// </summary>
	public override void becomeDestroyed(BaseItem byWho)
	{
		SoundPlayer.PlaySound("destroyBuilding", transform.position);
		base.becomeDestroyed(byWho);
		_seq.Kill();
	}

	/// <summary>
	/// Each helper is set to null after disposal, so a repeated call skips it.
	/// </summary>
	protected override void OnDestroyCalled()
	{
		base.OnDestroyCalled();
		if (_cBar != null)
		{
			_cBar.dispose();
			_cBar = null;
		}

		if (_seq != null)
		{
			_seq.Complete();
			_seq = null;
		}

		if (_planetaryExtraction != null)
		{
			_planetaryExtraction.dispose();
			_planetaryExtraction = null;
		}

		if (_cBonus != null)
		{
			_cBonus.dispose();
			_cBonus = null;
		}

		if (_rProduction != null)
		{
			_rProduction.dispose();
			_rProduction = null;
		}
	}

	/// <summary>
	/// HOVER between -4 and 4 puts y between -54 and -46. Only y changes here, and x and z stay
	/// where Start placed the module.
	/// </summary>
	void Update()
	{
		var pos = transform.position;
		pos.y = HOVER - 50;

		transform.position = pos;
	}
		

	/// <summary>
	/// False outside ContextBase base mode. Otherwise true when production, extraction or the bonus
	/// is ready. Reaching the bonus check reads _cBonus, which Start creates only in ContextArea
	/// base mode.
	/// </summary>
	public bool tapAction
	{
		get
		{
			if (Game.CONTROLLER.contextBase.mode != ContextBase.MODE.BASE)
			{
				return false;
			}

			if (tapCollect)
			{
				return true;
			}

			if (_planetaryExtraction != null && _planetaryExtraction.isReady)
			{
				return true;
			}

			if (_cBonus.bonusReady)
			{
				return true;
			}

			return false;
		}
	}

	public void animEvent (int id)
	{
		if(id == 1)
		{
			transform.Find("sparks").GetComponent<ParticleSystem>().Play();
		}
	}

	/// <summary>
	/// The priority order is bonus, then production, then extraction, and there is one collect per
	/// tap.
	/// </summary>
	public void tapThat()
	{
		if (_cBonus.bonusReady)
		{
			_cBonus.collect();
		}
		else if (tapCollect)
		{
			_rProduction.collect();
		}
		else if (_planetaryExtraction != null && _planetaryExtraction.isReady)
		{
			_planetaryExtraction.collect();
		}
	}

	bool tapCollect
	{
		get
		{
			if (_rProduction != null)
			{
				return _rProduction.ready();
			}
			return false;
		}
	}

	public GameObject showMessage (string s)
	{
		GameObject icon = ResourceIndicator.CreateTextIndicator(s, gameObject);
		return icon;
	}

	public ModuleCBar cBar
	{
		get {
			return _cBar;
		}
	}

	public PlanetaryExtraction planetaryExtraction
	{
		get {
			return _planetaryExtraction;
		}
	}

	/// <summary>
	/// A module is friendly when its row belongs to Game.ME, whatever its team or _forceFriendly.
	/// </summary>
	public override bool friendly
	{
		get
		{
			return row.rowSet.paradigmObject == Game.ME;
		}
	}

	public ResourceProduction resourceProduction
	{
		get {
			return _rProduction;
		}
	}
}
