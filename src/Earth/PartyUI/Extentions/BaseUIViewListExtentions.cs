/*
 * Aggregates state over a list of views: it counts as loaded only when every view is loaded (an
 * empty list counts as loaded), counts as errored when any view reports an error, and applies
 * visibility or disposal to each view in list order.
 */
using System.Collections.Generic;
using UnityEngine;

using Earth.PartyUI.View;

namespace Earth.PartyUI.Extentions {
	static public class BaseUIViewListExtentions {

		static public bool isViewLoaded(this List<BaseUIView> list) {
			foreach (BaseUIView view in list) {
				if (!view.isLoaded) {
					return false;
				}
			}
			return true;
		}

		static public bool isViewError(this List<BaseUIView> list) {
			foreach (BaseUIView view in list) {
				if (view.isError) {
					return true;
				}
			}
			return false;
		}

		static public void UpdateVisible(this List<BaseUIView> list, bool visible) {
			foreach (BaseUIView view in list) {
				view.active = visible;
			}
		}

		static public void UnloadAllView(this List<BaseUIView> list) {
			foreach (BaseUIView view in list) {
				view.Dispose();
			}
		}
	}
}
