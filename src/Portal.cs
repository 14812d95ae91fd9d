/*
 * Spins a portal's triangle and pairs the portal with another portal of the same GenericValue.
 * While no partner is set, Update scans the portals of LevelObjectsManager every frame. Each frame
 * it eases the spin speed back toward AngSpeedNmrl. OnCollide and OnOut add and remove the same
 * Boost, so one of each cancels out.
 */
using UnityEngine;

public class Portal : MonoBehaviour
{

    public Transform Triangle;
    public float AngSpeedNmrl;

    

    public float Boost;
    public float Decay;
    private float angularVelocity;

    public Portal AssociatedPortal;
    /// <summary>
    /// Hides the attached text mesh when the portal is created.
    /// </summary>
    private void Awake()
    {
        GetComponent<TextMeshUpdater>().TextMesh.gameObject.SetActive(false);
    }
    void Update()
    {
        if(AssociatedPortal == null)

            if (LevelObjectsManager.Instance.Portals != null && LevelObjectsManager.Instance.Portals.Length > 0)
            {
                for (int i = 0; i < LevelObjectsManager.Instance.Portals.Length; i++)
                {
                    // A portal never pairs with itself; if several portals share the value, the
                    // last match in the array is kept.
                    if (LevelObjectsManager.Instance.Portals[i] != null && LevelObjectsManager.Instance.Portals[i].GetInstanceID() != this.GetInstanceID() && LevelObjectsManager.Instance.Portals[i].GetComponent<PrefabParameters>().Parameters.GenericValue == this.GetComponent<PrefabParameters>().Parameters.GenericValue)
                    {
                        AssociatedPortal = LevelObjectsManager.Instance.Portals[i];
                    }
                }
            }
        // On cherche le portail associé

        angularVelocity = Mathf.Lerp(angularVelocity, AngSpeedNmrl, Decay * Time.deltaTime);
        // Speed was eased above with t = Decay × deltaTime, so 10 toward 2 with Decay 5 at 0.02 s
        // gives 9.2. Rotate turns by that many degrees each frame, not each second.
        Triangle.Rotate(0, 0, angularVelocity, Space.Self);



    }

    public void OnCollide()
    {


        angularVelocity += Boost;

    }
    public void OnOut()
    {


        angularVelocity -= Boost;

    }


}
