/*
 * Keeps level selection data across scene loads. Awake marks the object DontDestroyOnLoad, and
 * getSingleton returns the one in the scene or instantiates the "DataHolder" resource. It holds
 * either XML plus a level name, or a name alone, and a first-load flag.
 */
using UnityEngine;

public class DataHolder : MonoBehaviour {

  void Awake() {
    DontDestroyOnLoad(transform.gameObject);
  }

  public static DataHolder getSingleton() {
    DataHolder temp = FindObjectOfType(typeof(DataHolder)) as DataHolder;
    if ( temp ) {
      return temp;
    } else {
      // The loaded prefab needs a DataHolder component for GetComponent to return one.
      GameObject o = Instantiate(Resources.Load("DataHolder")) as GameObject;
      o.name = "__dataHolder";
      return o.GetComponent<DataHolder>();
    }
  }


  // for editor playtests outside of normal game cycle, store a level xml here
  private string xml = string.Empty;
  private string levelName = string.Empty;
  public void setLevel(string xmlContent, string levelName) {
    xml = xmlContent;
    this.levelName = levelName;
  }

  /// <summary>
  /// Clears xml so content from an earlier two-argument call isn't returned alongside the new name.
  /// </summary>
  public void setLevel(string levelName) {
    xml = string.Empty;
    this.levelName = levelName;
  }

  public string getLevelContentXML() {
    return xml;
  }

  public string getLevelName() {
    return levelName;
  }

  private bool firstLoad = false;
  public void setFirstLoad(bool val) {
    firstLoad = val;
  }

  public bool getFirstLoad() {
    return firstLoad;
  }
}
