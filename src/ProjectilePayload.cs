/*
 * Carries one projectile's damage from firing to impact. Construction reserves the damage as
 * pending on the target's vitals. deliver releases that reservation and hands the hit to a
 * DamageDealer, whose completion fires the optional callback with this payload.
 */
using UnityEngine;
using System;

public class ProjectilePayload
{
    GameObject _creator;
    GameObject _target;
    DamageAmount _damageAmount;
    Action<ProjectilePayload> _callback;
    bool _delivered;
    bool _pendingAdded;
    DamageDealer _dealer;

    private bool _allowDodge = true;
    
    public ProjectilePayload(GameObject creator, GameObject target, DamageAmount damageAmount, Action<ProjectilePayload> callback = null, bool allowDodge = true)
    {
        _allowDodge = allowDodge;
        
        _creator = creator;
        _target = target;
        _damageAmount = damageAmount;
        _callback = callback;
		
        // No damage is reserved while damage is paused, and deliver and cancel then remove nothing.
        if (_damageAmount.damage != 0f &&
            !Game.CONTROLLER.context.getModule<PauseManager>().isPaused(PauseManager.PauseType.Damage))
        {
            _target.GetComponent<BaseItem>().vitals.addPendingDamage(_damageAmount.damage);
            _pendingAdded = true;
        }
    }
    
    public void deliver()
    {
        _delivered = true;
        if (_pendingAdded)
            _target.GetComponent<BaseItem>().vitals.removePendingDamage(_damageAmount.damage);
        _dealer = new DamageDealer(_damageAmount, _target, _creator, _allowDodge, afterDealer);
    }

    private void afterDealer()
    {
        // invokes the callback at this point, reliably indicating the projectile has hit and done its thing
        if (_callback != null)
        {
            _callback(this);
        }
    }
    
    public void cancelPendingDamage()
    {
        // Also skipped if the target object is gone.
        if (_pendingAdded && _damageAmount.damage != 0f && _target != null)
        {
            _target.GetComponent<BaseItem>().vitals.removePendingDamage(_damageAmount.damage);
        }
    }

    public float damageDealt
    {
        // Before deliver this is the planned damage; afterwards it is what the dealer reports.
        get { return (_dealer == null) ? _damageAmount.damage : _dealer.dealt; }
    }

    public GameObject target
    {
        get { return _target; }
    }

    public bool delivered
    {
        get { return _delivered; }
    }
}
