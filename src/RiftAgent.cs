/*
 * Keeps an AI-driven item in sync across a Photon room. On the master client, each frame gathers
 * the AIBase state into a hashtable. That state is registered with RiftAgentUpdater only when it
 * differs from the previous snapshot. On other clients, receiveUpdate passes incoming state to the
 * AIBase. receiveMessage applies one-off events: destruction, projectiles, floating text, stun and
 * mind control.
 */
using System;
using System.Collections;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class RiftAgent : MonoBehaviour {

    public static float FREQUENCY = 100f;
    public string id;

    Hashtable _hash = new Hashtable();
    Hashtable _hashOld = new Hashtable(); // holds the previous update for comparison
    private float _timer;

    void Start() {
        // Random.Range with int bounds excludes the upper bound, so the timer starts between 100
        // and 199 when FREQUENCY is 100.
        _timer = UnityEngine.Random.Range(0, (int) FREQUENCY) + FREQUENCY;
    }

    void Update() {
        if(PhotonNetwork.isMasterClient) {
            _timer += Time.deltaTime;

            if(_timer > FREQUENCY) {
                _timer = _timer % FREQUENCY;
            }
            // sendUpdate runs on every master-client frame, whatever value the timer holds.
            sendUpdate();
        }
    }

    private void sendUpdate() {
        if(GetComponent<AIBase>() == null) return;

        int oldHashCode = _hash.GetHashCode();

        // The two tables swap roles: the last snapshot becomes _hashOld, and the older table is
        // reused for the new state.
        Hashtable oldHashOld = _hash;
        _hash = _hashOld;
        _hashOld = oldHashOld;

        // fill _hash with the new goodies, will be used for comparison on next update
        this.GetComponent<AIBase>().getUpdate(_hash);
        
        if(!hashTablesAreSame(_hash, _hashOld))
            Game.CONTROLLER.context.getModule<RiftAgentUpdater>().register(this, _hash);
    }

    private bool hashTablesAreSame(Hashtable a, Hashtable b) {
        if(a == null || b == null) return false;
        if(a.Keys.Count != b.Keys.Count) return false;
        foreach(DictionaryEntry entry in a) {
            if(b.ContainsKey(entry.Key) == false) return false;
            // Values are compared with Equals, so boxed numbers of different types, such as int 1
            // and long 1, count as different.
            if(b[entry.Key].Equals(entry.Value) == false) return false;
        }
        return true;
    }

    public void receiveUpdate(Hashtable h) {
        AIBase ai = gameObject.GetComponent<AIBase>();
        if(ai != null)
            ai.receiveUpdate(h);
    }

    public void receiveMessage(Hashtable h) {
        // Keys are checked in a fixed order and only the first match is handled, so a table with
        // both destroyed and stun only destroys.
        if(h.ContainsKey("destroyed")) {
            BaseItem by = null;
            string byId = Convert.ToString(h["by"]);
            // Convert.ToString turns a missing by value into an empty string, so the destroyer
            // stays null.
            if(byId != string.Empty)
                by = Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(byId);

            BaseItem item = GetComponent<BaseItem>();
            item.vitals.flagDestroyed();
            item.becomeDestroyed(by);
        } else if(h.ContainsKey("proj")) {
            int type = Convert.ToInt32(h["proj"]);
            BaseItem target = Game.CONTROLLER.context.getModule<RiftIdManager>().lookUp(Convert.ToString(h["t"]));

            Game.CONTROLLER.context.getModule<ItemFactory>().createProjectile(type, gameObject, target.gameObject, null);
        } else if(h.ContainsKey("1up")) {
            Game.CONTROLLER.context.getModule<ItemFactory>().createOneUpText(gameObject, Convert.ToString(h["1up"]), Color.white);
        } else if(h.ContainsKey("stun")) {
            bool isStunned = (Convert.ToInt32(h["stun"]) == 1);

            if(GetComponent<AIBase>() == null) return;

            if(isStunned) {
                GetComponent<AIBase>().stunOn();
            } else {
                GetComponent<AIBase>().stunOff();
            }
        } else if(h.ContainsKey("mc")) {
            bool isMC = (Convert.ToInt32(h["mc"]) == 1);

            if(isMC)
                GetComponent<AIBase>().mindControlOn();
            else
                GetComponent<AIBase>().mindControlOff();
        }
    }

    public void sendOneUp(string s) {
        Hashtable h = new Hashtable();
        h["1up"] = s;
        Game.CONTROLLER.context.getModule<RiftAgentUpdater>().message(this, h, false);
    }

}
