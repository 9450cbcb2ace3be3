/*
 * Shows the drops of a server response one after another, waiting for each PowerUpIndicator
 * callback before starting the next. Drops that carry an "amount" are shown as they come. Drops
 * without one are tallied by type and typeid and shown as grouped items once the list is empty.
 * The optional callback runs after the last display, or at once when the response has no "drops".
 */
using System.Collections.Generic;

public class ItemsReceivedSyncronous {

	private ServerRequest _s;
	private System.Action _callback;
	private List<object> _items;
	/// <summary>
	/// Counts per "type_typeid" key: two drops of type ship with typeid 3 leave "ship_3" at 2,
	/// which is later shown as one item with amount 2.
	/// </summary>
	private Dictionary<string, int> _sums = new Dictionary<string, int> ();

	public ItemsReceivedSyncronous (ServerRequest s, System.Action callback = null) {
		_s = s;
		_callback = callback;

		if (s.parsed.ContainsKey ("drops")) {
			parse ();

		} else {
			done ();
		}
	}

	public void addItem (object item) {
		_items.Add (item);
	}

	void done () {
		if (_callback != null) {
            _callback();
		}
	}

	void parse () {
		_items = _s.parsed ["drops"] as List<object>;
		doNext ();

	}

	void doNext () {
		if (_items.Count > 0) {
			var item = _items[0] as Dictionary<string, object>;
			_items.RemoveAt (0);
			if (item.ContainsKey("amount")) {
                display(item);
			} else {
				string id = item ["type"] + "_" + item ["typeid"];
				if (!_sums.ContainsKey (id)) {
					_sums [id] = 0;
				}
				_sums [id]++;
				doNext();
			}

		} else if (_sums.Count > 0) {
			string id = string.Empty;
			int count = 0;
			// Only the last pair enumerated survives the loop; that pair is removed and displayed,
			// so each call shows one group.
			foreach ( KeyValuePair<string, int> sum in _sums) {
				id = sum.Key;
				count = sum.Value;
			}
			_sums.Remove (id);
            string[] xs = id.Split('_');
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["type"] = xs[0];
            item["typeid"] = xs[1];
            item["amount"] = count;
			display (item);
		} else {
            done();
		}
	}

	void display (Dictionary<string, object> item) {
        var test = new PowerUpIndicator(item, PowerUpIndicator.Mode.Item, ()=>{
			doNext();
		});
	}
	

	

}
