/*
 * Initialise and Set have empty bodies, so the item keeps its prefab appearance.
 */
namespace Valrovel.View.VehicleDesigner
{
  using UnityEngine;

  public class ReuseDesignCategoryItem : MonoBehaviour
  {
    public void Initialise()
    {

    }

    public void Set(Vehicle design)
    {

    }
  }
}
