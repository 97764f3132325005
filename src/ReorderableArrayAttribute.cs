using UnityEngine;

/// <summary>
/// Decorate an array or list field with this atttibute to make it
/// reorderable in the inspector.  Handles custom PropertyDrawer's
/// said to this elements too!
/// </summary>
public class ReorderableArrayAttribute : PropertyAttribute {}
