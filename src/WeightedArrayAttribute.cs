/*
 * Marks an array or list field so an inspector drawer can show each element's weight as a share of
 * the total, and only stores the names of the fields that drawer reads.
 */
using UnityEngine;
using System;

/// <summary>
/// Array attribute that makes an array mark it's elements as "weighted."
/// 
/// NOTE: Elements inside the array must have a field name matching the weightPropertyName string field input, even if it's inherited from a base class
/// Otherwise, it won't show the element's weight.
/// 
/// Weights are essentially priorities and are handled in the WeightedArrayDrawer class.
/// 
/// For example, an array of elements with weights [4, 2, 3, 1] will be rendered as:
/// [40 %] (== 4/10)
/// [20 %]
/// [30 %]
/// [10 %]
/// </summary>
public class WeightedArrayAttribute : PropertyAttribute
{
	/// <summary>
	/// Left null unless the two-argument constructor is used.
	/// </summary>
	public string m_dataPropertyName; // name of the property to show post-weights
	public string m_weightPropertyName = "m_weight"; // name of the weight property, defaulted to "m_weight"

	public WeightedArrayAttribute() {}
	/// <summary>
	/// Changes only the weight field name, so the data field name stays unset.
	/// </summary>
	public WeightedArrayAttribute(string weightPropertyName) {
		m_weightPropertyName = weightPropertyName;
	}
	public WeightedArrayAttribute(string weightPropertyName, string dataPropertyName) {
		m_weightPropertyName = weightPropertyName;
		m_dataPropertyName = dataPropertyName;
	}
}
