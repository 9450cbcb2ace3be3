/*
 * Shared behaviour for crafts tied to a ParadigmRow. It decides friendliness from the row's owner,
 * attaches and removes selection and ability-range visuals, and reads size and range values.
 * Capital ships read these values from the rarity table and their active ability, while other
 * crafts read them from their own type. Destruction fires DEATH_NOTIFICATION after base handling,
 * and destroy cleanup removes the visuals and disables the child sphere collider.
 */
using Holoville.HOTween;
using UnityEngine;
using System;

public class BaseCraft : BaseItem {
	public ParadigmRow row;
	public event Action DEATH_NOTIFICATION;
	
	public int escorts;
	public int interceptors;

	public BaseCraft() : base() { }

	public override void Update() {
		base.Update();
	}

	public override bool friendly { 
		get {
			// A forced-friendly flag wins; otherwise the craft is friendly when its row set
			// belongs to Game.ME.
			if (_forceFriendly) return true;
			return row.rowSet.paradigmObject == Game.ME;
		}
	}
	
	

	

	
	private GameObject _range;
	private GameObject _select;
	/// <summary>
	/// A distance of -1 picks the default offset: -30 for interceptors and -70 for other crafts.
	/// The marker is built once, only when the craft is not destroyed, scaled by radius on x and z,
	/// and parented while keeping its local values.
	/// </summary>
	public void showSelect(bool b, float distance = -1) {
		if (distance == -1) {
			if (this is BaseInterceptor) {
				distance = -30;
			} else {
				distance = -70;
			}
		}
		
		if (b) {
			if (_select == null && !vitals.isDestroyed) {
				_select = Helpers.create("etc/shipSelect", null, true);
				_select.transform.localPosition = Vector3.zero;
				_select.transform.Find("ring").localPosition = new Vector3(0, distance, 0);
				_select.transform.Find("ring2").localPosition = new Vector3(0, distance/2, 0);
				_select.transform.Find("ring2").localScale = new Vector3(.5f, distance, 15);
				
				float size = radius;

				_select.transform.localScale = new Vector3(size, 1, size);
				_select.transform.SetParent(transform, false);
			}
		} else {
			if (_select != null) {
				Destroy(_select);
				_select = null;
			}
		}
	}
	
	/// <summary>
	/// Hides both visuals so no child marker outlives the craft, then disables the child sphere
	/// collider if there is one.
	/// </summary>
	protected override void OnDestroyCalled() {
		base.OnDestroyCalled();
		
		showRange(false);
		showSelect(false);
		
		if (GetComponentInChildren<SphereCollider>() != null)
			GetComponentInChildren<SphereCollider>().enabled = false;
	}
	
	public override void becomeDestroyed(BaseItem byWho) {
		base.becomeDestroyed(byWho);
		if (DEATH_NOTIFICATION != null) DEATH_NOTIFICATION();
	}
	
	public void showRange(bool b) {
		if (b) {
			if (_range == null) {
				_range = Helpers.create("etc/abilityRing", null, true);
				_range.transform.localPosition = Vector3.zero;
				
				// abilityRange is scaled by 2 before being used as the ring's size; a capital ship
				// with no active ability gives -1, so the size becomes -2.
				float size = abilityRange * 2;
				_range.transform.localScale = new Vector3(size, size, size);
				_range.transform.SetParent(transform, false);
			}
		} else {
			if (_range != null) {
				Destroy(_range);
				_range = null;
			}
		}
	}

	
	public float radius {
		get {
			if (this is BaseCapitalShip) {
				// Capital ships take radius from their rarity row rather than their own type.
				return TypeSelect.select("capital_ship_rarities", row.getInt("rarity")).getFloat("radius");
			} else {
				return row.type().getFloat("radius");
			}
		}
	}
	
	public float colliderSize {
		get {
			if (this is BaseCapitalShip) {
				return TypeSelect.select("capital_ship_rarities", row.getInt("rarity")).getFloat("colliderSize");
			} else {
				return row.type().getFloat("colliderSize");
			}
		}
	}
	
	private float abilityRange {
		get {
			if (this is BaseCapitalShip) {
				// Finds the active-ability row whose host is this ship's id.
				var activeAbilityRow = row.rowSet.paradigmObject["capital_ship_active"].where("host", row.getInt("id")).first();
				if (activeAbilityRow == null) return -1;
				var activeAbility = TypeSelect.select("abilities", activeAbilityRow.type().getString("ability"));
				// The ability's target_range formula is evaluated at the ship's level.
				return Functions.run(activeAbility.getString("target_range"), row.getInt("level"));
			} else {
				var activeAbility = TypeSelect.select("abilities", row.type().getString("ability"));
				return Functions.run(activeAbility.getString("target_range"), row.getInt("level"));
			}
		}
	}
	
	/// <summary>
	/// Defaults to true; subclasses compare their level or upgrade with a limit.
	/// </summary>
	public virtual bool isLevelMaxed {
		get {
			 return true;
		}
	}
}
