/*
 * Checks that a fade component on a parent object changes only the alpha of its child renderers'
 * materials, keeping each child's own colour, after one engine step.
 */
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene at a time, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FadeAtDistanceTests
{
    [Fact]
    public void PartsKeepTheirOwnColoursWhileAlphaFollowsTheCameraDistance()
    {
        // Clears any scene left by an earlier test, since the engine holds one shared scene.
        Engine.Reset();
        GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObject.AddComponent<Camera>();
        // Camera and stand differ only in z (13 versus 3), so the banner sits 10 units away.
        cameraObject.transform.position = new Vector3(5f, 0f, 13f);
        GameObject stand = new GameObject("Stand");
        stand.transform.position = new Vector3(5f, 0f, 3f);
        GameObject banner = new GameObject("Banner");
        banner.transform.parent = stand.transform;
        banner.transform.localPosition = Vector3.zero;
        Renderer[] parts = new Renderer[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject part = new GameObject("Part");
            part.transform.parent = banner.transform;
            parts[i] = part.AddComponent<Renderer>();
            // Part 0 gets opaque blue (0,0,1,1) and part 1 opaque red (1,0,0,1).
            parts[i].materials = new[] { new Material { color = new Color(i, 0f, 1f - i, 1f) } };
        }
        banner.AddComponent<FadeAtDistance>();

        Engine.Step(0.1f);

        for (int i = 0; i < 2; i++)
        {
            Color color = parts[i].materials[0].color;
            // At 10 units alpha should be 0.5, with red and blue unchanged.
            Assert.Equal((i, 1f - i, 0.5f), (color.r, color.b, color.a));
        }
    }
}
