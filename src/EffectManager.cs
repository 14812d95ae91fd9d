/*
 * Stretches its first child to the main orthographic camera's view. It fades the child's shared
 * material toward color while time scale is not 1 and back to UltraUtils.TrueClear otherwise.
 */
using UnityEngine;
using SymeNex;

public class EffectManager : Singleton<EffectManager> {

    private Transform child;
    [SerializeField]
    private Color color;

	private void Start()
	{
        child = transform.GetChild(0);
        child.GetComponent<Renderer>().enabled = true;
        child.GetComponent<Renderer>().sharedMaterial.color = UltraUtils.TrueClear;
        float aspectRatio = Camera.main.aspect;
        Vector2 targetScreenSize = new Vector2(Camera.main.orthographicSize, aspectRatio * Camera.main.orthographicSize);
        // Width is aspect × orthographicSize and height is the size itself; Update recomputes this
        // so view changes are followed.
        child.localScale = new Vector3(targetScreenSize.y, targetScreenSize.x);
    }

	private void Update()
	{
        float aspectRatio = Camera.main.aspect;
        Vector2 targetScreenSize = new Vector2(Camera.main.orthographicSize, aspectRatio * Camera.main.orthographicSize);
        child.localScale = new Vector3(targetScreenSize.y, targetScreenSize.x);
        if (Time.timeScale != 1)
        {
            // Unscaled delta keeps this fade moving even at time scale 0. Changing sharedMaterial
            // affects every renderer that uses it.
            child.GetComponent<Renderer>().sharedMaterial.color = Color.Lerp(child.GetComponent<Renderer>().sharedMaterial.color, color, 10 * Time.unscaledDeltaTime);
        }
        else
        {
            child.GetComponent<Renderer>().sharedMaterial.color = Color.Lerp(child.GetComponent<Renderer>().sharedMaterial.color, UltraUtils.TrueClear, 10 * Time.deltaTime);
        }
    }
}
