/*
 * An alert for a failed connection. Its retry button closes the alert first and then runs the
 * caller's retry callback.
 */
using System;

public class ModalConnectionAlert : Modal {
	private System.Action _retryCallback;

	public ModalConnectionAlert(System.Action callback) {
		_retryCallback = callback;
		createVisual();
		setButton(runCallback, null, "buttonRetry");
		fill();
	}

	private void fill() {
	}

	private void runCallback() {
		this.close();
		_retryCallback();
	}

	public override void open() {
		base.open();
	}

	public override void close() {
		base.close();
	}
}
