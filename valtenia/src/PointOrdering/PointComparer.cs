/*
 * Orders points by X, then Z, then Y; both comparer interfaces share this one order, so sorts and
 * searches through either agree, and each construction first passes a license check.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PointOrdering
{
	[System.ComponentModel.LicenseProviderAttribute(typeof(PointComparerLicenseProvider))]
	internal class PointComparer : System.Collections.IComparer, IComparer<valtenia.VectorGeometry.Point> {
		int System.Collections.IComparer.Compare(object a, object b) {
			valtenia.VectorGeometry.Point first = (valtenia.VectorGeometry.Point)a;
			valtenia.VectorGeometry.Point second = (valtenia.VectorGeometry.Point)b;
			// Y decides only when X and Z tie: a point with X 1 and Z 0 sorts before one with X 1
			// and Z 9, whatever their Y.
			if (first.X != second.X) {
				return first.X.CompareTo(second.X);
			}
			if (first.Z != second.Z) {
				return first.Z.CompareTo(second.Z);
			}
			return first.Y.CompareTo(second.Y);
		}

		// The same order for the typed callers, such as List<Point>.BinarySearch.
		int IComparer<valtenia.VectorGeometry.Point>.Compare(valtenia.VectorGeometry.Point a, valtenia.VectorGeometry.Point b) {
			return ((System.Collections.IComparer)this).Compare(a, b);
		}

		public PointComparer() {
			// LicenseManager.Validate throws LicenseException when no valid license is granted, so
			// no comparer is created without one.
			System.ComponentModel.LicenseManager.Validate(typeof(PointComparer));
		}
	}
}
