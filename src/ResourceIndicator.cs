/*
 * Builds floating indicators over a game object. Each method instantiates a prefab and makes its
 * BillboardObject track the given parent. It then parents the indicator under the canvas tagged
 * billboardCanvas and fills its second child with an icon from the shared sheet or a text string.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ResourceIndicator
{
  public ResourceIndicator () 
  {
  }

  public static GameObject CreateResourceIndicator(string resource, GameObject parent)
  {
    GameObject newIndicator = Helpers.create("etc/bar2d/resourceIndicator");
    BillboardObject objBillBoard = newIndicator.GetComponent<BillboardObject>();
    objBillBoard.trackedObject = parent;

    newIndicator.transform.SetParent(GameObject.FindGameObjectWithTag("billboardCanvas").transform);
    // Child index 1 must hold an Image; the resource name is used as the sprite name.
    newIndicator.transform.GetChild(1).GetComponent<Image>().sprite = Helpers.spriteSheetLoad("etc/bar2d/iconsSheet", resource);
    return newIndicator;
  }

  public static GameObject CreateTextIndicator(string text, GameObject parent)
  {
    GameObject newIndicator = Helpers.create("etc/bar2d/resourceIndicator_text");
    BillboardObject objBillBoard = newIndicator.GetComponent<BillboardObject>();
    objBillBoard.trackedObject = parent;

    newIndicator.transform.SetParent(GameObject.FindGameObjectWithTag("billboardCanvas").transform);
    newIndicator.transform.GetChild(1).GetComponent<Text>().text = text;
    return newIndicator;
  }
}
