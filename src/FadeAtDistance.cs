/*
 * Makes this object and its child renderers fade with distance from a target, which defaults to
 * the main camera. Start copies each renderer's material instances. Update turns the clamped
 * distance into an alpha, writes it into each copied material's _Color, and reassigns the
 * materials.
 */
using System.Collections.Generic;
using UnityEngine;

public class FadeAtDistance : MonoBehaviour
{
	public float alpha = 1f;
	public float maximumDistance = 12f;
	public float minimumDistance = 8f;
	public bool fadeObject;
	public float fadeFrom;
	public float fadeTo;
	List<List<Material>> mats;
	Renderer[] renderers;
	public float distance;
	public float norm;
	public Transform target;

	private void Start()
	{
		if (target == null)
		{
			target = Camera.main.transform;
		}
		mats = new List<List<Material>>();
		renderers = transform.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers)
		{
			if (rend)
			{
				List<Material> list = new List<Material>();
				list.AddRange(rend.materials);
				mats.Add(list);
			}
		}
	}

	private void Update()
	{
		if (!target && mats.Count == 0)
		{
			return;
		}
		// Without a target, norm keeps its last value, so alpha stays unchanged.
		if (target)
		{
			distance = (transform.position - target.transform.position).magnitude;
			distance = Mathf.Clamp(distance, minimumDistance, maximumDistance);
			// With the defaults 8 and 12, a distance of 10 gives (10-8)/(12-8) = 0.5. Closer than
			// 8 is clamped to 0 (transparent), and beyond 12 is clamped to 1 (opaque).
			norm = (distance - minimumDistance) / (maximumDistance - minimumDistance);
			norm = Mathf.Clamp01(norm);
		}
		alpha = norm;
		foreach (List<Material> list in mats) { 
            foreach (Material material in list)
			{
				material.SetColor("_Color", new Color(material.color.r, material.color.g, material.color.b, alpha));
			}
        }
        foreach (Renderer rend in renderers) {
            if (rend)
            {
                rend.materials = mats[System.Array.IndexOf(renderers, rend)].ToArray();
            }
        }
	}
}
