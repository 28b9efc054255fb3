/*
 * Docks windows spawned by WindowFactory into DockRoot and checks the resulting layout. One test
 * checks which edge of a docked window a point falls on. Another checks where a right-hand split
 * puts both windows and the divider, and a third checks that typed program settings are clamped or
 * reverted.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LayoutTests : TestScene
{
    private LayoutWindow DockedWindow(WindowType type)
    {
        LayoutWindow window = WindowFactory.instance.SpawnWindow(type, WindowMode.ProtoType, 0x1);
        DockRoot.instance.TryAddRootWindow(window);
        return window;
    }

    [Fact]
    public void DropTypeFollowsTheEdgesOfADockedWindow()
    {
        StartProgram();
        LayoutWindow window = DockedWindow(WindowType.Graph);
        var rect = (RectTransform)window.transform;
        // The docked Graph window fills 960 by 500, the size the drop points below are measured
        // against.
        Assert.Equal(new Vector2(960f, 500f), rect.rect.size);

        // Points within 50 of the left or right edge, or 20 of the top or bottom, pick that edge.
        // A y of 480 counts as Top, so y grows upward, and the middle point gives Center.
        Assert.Equal(DropType.Left, DockSystem.GetDropType(rect, new Vector2(50f, 250f)));
        Assert.Equal(DropType.Right, DockSystem.GetDropType(rect, new Vector2(910f, 250f)));
        Assert.Equal(DropType.Top, DockSystem.GetDropType(rect, new Vector2(480f, 480f)));
        Assert.Equal(DropType.Bottom, DockSystem.GetDropType(rect, new Vector2(480f, 20f)));
        Assert.Equal(DropType.Center, DockSystem.GetDropType(rect, new Vector2(480f, 250f)));
    }

    [Fact]
    public void SplitPlacesBothChildrenAroundTheDivider()
    {
        StartProgram();
        Screen.SetResolution(406, 300, false);
        LayoutWindow first = DockedWindow(WindowType.Value);
        LayoutWindow second = WindowFactory.instance.SpawnWindow(WindowType.Graph, WindowMode.ProtoType, 0x1);
        Assert.True(DockRoot.instance.TryDockWindow(DockRoot.instance.root, second, DropType.Right));

        var split = Assert.IsType<SplitNode>(DockRoot.instance.root);
        var firstRect = (RectTransform)first.transform;
        var secondRect = (RectTransform)second.transform;
        var dividerRect = (RectTransform)split.divider.transform;
        Assert.Equal(new Vector2(0f, 0f), firstRect.anchoredPosition);
        // At a width of 406, the first window takes 200, the 6-wide divider starts at 200, and the
        // second starts at 206 and takes the remaining 200 (200 + 6 + 200 = 406).
        Assert.Equal(new Vector2(200f, 260f), firstRect.sizeDelta);
        Assert.Equal(new Vector2(200f, 0f), dividerRect.anchoredPosition);
        Assert.Equal(6f, dividerRect.sizeDelta.x);
        Assert.Equal(new Vector2(206f, 0f), secondRect.anchoredPosition);
        Assert.Equal(200f, secondRect.rect.width);
    }

    [Fact]
    public void ProgramSettingsClampTypedValuesAndRevertBadText()
    {
        StartProgram();
        Click("Settings");
        Click("SettingsWindow/ProgramSettings");
        var slider = Commands.Find("ProgramSettingsWindow/RadiusSlider", System.Console.Out).GetComponent<Slider>();
        var input = Commands.Find("ProgramSettingsWindow/RadiusInput", System.Console.Out).GetComponent<TMP_InputField>();
        int sliderEvents = 0;
        slider.onValueChanged.AddListener(_ => sliderEvents++);

        Command("type ProgramSettingsWindow/RadiusInput 12");
        // Typing 12 stores and shows the limit 10, with two decimals in the input.
        Assert.Equal(10f, SettingsManager.instance.settingsData.radius);
        Assert.Equal(10f, slider.value);
        Assert.Equal("10.00", input.text);

        Command("type ProgramSettingsWindow/RadiusInput abc");
        Assert.Equal("10.00", input.text);
        Assert.Equal(10f, SettingsManager.instance.settingsData.radius);

        Command("type ProgramSettingsWindow/GraphRangeInput 12.5");
        Assert.Equal("200", Commands.Find("ProgramSettingsWindow/GraphRangeInput", System.Console.Out).GetComponent<TMP_InputField>().text);
        // The slider followed the typed value without raising onValueChanged once.
        Assert.Equal(0, sliderEvents);
    }
}
