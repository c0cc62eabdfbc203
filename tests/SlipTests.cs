/*
 * Checks that a miss with a sphere's colour leaves the combo at zero and that later hits still
 * build a combo.
 */
using Xunit;

public class SlipTests : GameTest
{
    [Fact]
    public void AMissStartsNoCombo()
    {
        Start(36); // three yellow spheres come first
        StartGame();
        Steer("cyan");
        WaitUntil(() => gm.GetHealth() == 4, 8);
        Assert.Equal(0, ComboManager.GetMaxCombo());
        Steer("yellow");
        WaitUntil(() => gm.GetScore() == 200, 12);
        Assert.Equal(2, ComboManager.GetCombo());
    }
}
