/*
 * On Awake, walks this object's transform tree depth-first and maps each name to its Transform;
 * getTransform returns null for names not recorded.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlatHeirarchy : MonoBehaviour {
  public bool includeLeaves = true;
  public int depth = -1;
  private Dictionary<string, Transform> nameToTranform = new Dictionary<string, Transform>();

  void Awake() {
    flatten();
  }

  public Transform getTransform( string name ) {
    if ( nameToTranform.ContainsKey(name) ) {
      return nameToTranform[name];
    } else {
      return null;
    }
  }

  private void flatten() {
    nameToTranform.Clear();
    recordTransform(transform, 0);
  }

  /// <summary>
  /// Root is depth 0 and a negative depth means no limit, so depth 1 records the root and its
  /// children. Dictionary.Add throws on a repeated name, so recorded names must be unique.
  /// </summary>
  private void recordTransform(Transform trans, int thisDepth ) {
    if ( thisDepth <= depth || depth < 0 ) {
      if ( includeLeaves || (!includeLeaves && trans.childCount > 0) ) {
        nameToTranform.Add(trans.name, trans);
      }
      for ( int i = 0; i < trans.childCount; i++ ) {
        recordTransform(trans.GetChild(i), thisDepth + 1);
      }
    }
  }

}
