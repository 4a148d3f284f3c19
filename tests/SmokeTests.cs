using UnityEngine;
using Xunit;

public class SmokeTests : SceneTest
{
    [Fact]
    public void UfoSceneStartsTheCamera()
    {
        Host.LoadScene("ufo");
        Frames(5);
        Assert.NotNull(GameObject.Find("camera background"));
    }
}
