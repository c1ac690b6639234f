// One test a job of ../shared/JOBS.md, driven through the example's host as a player would type
// it, then the rules those jobs rest on.
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    private const string Dialog = "Dialog_MaidGestator";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh host. The statics these
    /// tests read (window stack, drawn list, log, messages) are shared, which is why parallel runs
    /// are turned off for the assembly.
    /// </summary>
    private readonly Host host = new Host(Host.FindRoot());

    /// <summary>
    /// Lines run in order, and each one sees the state the earlier ones left, so a click only works
    /// after a frame has drawn its target.
    /// </summary>
    private void Run(params string[] lines)
    {
        foreach (string line in lines) host.Run(line);
    }

    /// <summary>
    /// Only the named window's elements are kept; the palette, float menu and info card are read by
    /// passing their window names.
    /// </summary>
    private List<string> Texts(string window = Dialog) => host.LastFrame.Where(e => e.Window == window).Select(e => e.Text).ToList();

    /// <summary>Card names: the 24-high labels of the left column, below the filters.</summary>
    private List<string> Cards() => host.LastFrame
        .Where(e => e.Window == Dialog && e.Kind == "label" && e.Rect.x < 1190f && e.Rect.y > 300f && e.Rect.height == 24f)
        .Select(e => e.Text).ToList();

    /// <summary>
    /// The trailing "frame" draws the new dialog, so LastFrame holds its elements before any click
    /// or read.
    /// </summary>
    private void Open() => Run("gizmo 메이드 배양", "frame");

    private List<string> Draw()
    {
        // The list is copied here so that a later draw cannot change what this call returned.
        Run("draw");
        return Graphic.Drawn.ToList();
    }

    [Fact]
    public void Job1_GlowIsDrawnOnlyWithABill()
    {
        // With no bill, only one item is drawn.
        Assert.Single(Draw());
        host.Gestator.BillStack.AddBill(DefDatabase<RecipeDef>.GetNamedSilentFail("Make_Maid_Housekeeper").MakeNewBill());
        List<string> drawn = Draw();
        Assert.Equal(2, drawn.Count);
        // The second item is the glow, at a small y offset. The text match depends on how the
        // Vector3 stub prints.
        Assert.StartsWith("Things/Building/Production/MaidGestator/MaidGestator_Glow_north at (0, 0.03, 0)", drawn[1]);
        Assert.Empty(Log.Errors);
    }

    [Theory]
    [InlineData("power off")]
    [InlineData("switch off")]
    public void GlowIsBlockedByPowerOrSwitchOff(string command)
    {
        host.Gestator.BillStack.AddBill(DefDatabase<RecipeDef>.GetNamedSilentFail("Make_Maid_Housekeeper").MakeNewBill());
        Run(command);
        // Either command on its own keeps the glow away even though a bill is queued.
        Assert.Single(Draw());
    }

    [Fact]
    public void Job2_GizmoOpensTheCatalogBesideTheBaseGizmos()
    {
        List<string> labels = host.Gestator.GetGizmos().OfType<Command_Action>().Select(c => c.defaultLabel).ToList();
        // The exact order checks that the base switch gizmo comes first and the catalog gizmo is
        // added after it.
        Assert.Equal(new[] { "스위치 전환", "메이드 배양" }, labels);
        Open();
        // Opening leaves exactly one window, and its type name must match the dialog constant.
        Assert.Equal(Dialog, Assert.Single(Find.WindowStack.Windows).GetType().Name);
    }

    [Fact]
    public void Job3_CardsAreOrderedBySizeSourceLabelAndLockedOnesStaySelectable()
    {
        Open();
        Assert.Equal(new[] { "하우스키퍼", "스카우트", "가디언", "타이드워커", "스카이랜서", "불워크" }, Cards());
        // The research notice is a 170-high element, separate from the 24-high name labels that
        // Cards reads.
        Assert.Contains(host.LastFrame, e => e.Text == "연구 필요" && e.Rect.height == 170f);
        Assert.Contains("레시피 없음", Texts());
        Assert.Contains("대역폭 12", Texts());
        // Clicking a locked card still selects it, and the details then show the unmet-research
        // message.
        Run("click 가디언");
        Assert.Contains("필요 연구에 도달하지 않았습니다.", Texts());
    }

    [Fact]
    public void Job4_SizeTabShowsOneSize()
    {
        Open();
        Run("click 중형");
        Assert.Equal(new[] { "가디언", "타이드워커" }, Cards());
    }

    [Fact]
    public void Job5_SearchMatchesDefNameIgnoringCase()
    {
        Open();
        // Upper-case "SKY" still finds the card whose label is in Korean, so the match must come
        // from the def name and ignore case.
        Run("type SKY");
        Assert.Equal(new[] { "스카이랜서" }, Cards());
    }

    [Fact]
    public void Job6_PaletteChipSetsTheFilterAndCloses()
    {
        Open();
        Run("click 고유: 전체");
        // The close X and the title are dropped, and the rest are sorted ordinally, so the chips
        // are compared as a set.
        Assert.Equal(new[] { "강습", "구조", "전체", "충전", "포격", "흑점 방어" }, Texts("Dialog_FilterPalette").Where(t => t != "X" && t != "고유 태그 선택").OrderBy(t => t, StringComparer.Ordinal));
        Run("click 충전");
        // Picking a chip closes the palette and leaves only the dialog.
        Assert.Single(Find.WindowStack.Windows);
        Assert.Contains("고유: 충전", Texts());
        Assert.Equal(new[] { "스카우트" }, Cards());
    }

    [Fact]
    public void FiltersCombineAsAndAndPalettesListOnlyPresentNormalisedKeys()
    {
        Open();
        Run("click 작업: 전체", "click 운반", "click 특수: 전체");
        List<string> special = Texts("Dialog_FilterPalette");
        // Assert.Single with a value requires exactly one entry equal to 정찰. The next two checks
        // show that keys from the work filter and the unique-tag set are absent.
        Assert.Single(special, "정찰");
        Assert.DoesNotContain("운반", special);
        Assert.DoesNotContain("충전", special);
        Run("click 방어");
        // Work = 운반 and special = 방어 together leave two cards, so the filters narrow each other.
        Assert.Equal(new[] { "가디언", "불워크" }, Cards());
    }

    [Fact]
    public void Job7_ResetClearsSearchFiltersAndTab()
    {
        Open();
        Run("click 소형", "type 하우스", "click 출처: 전체", "click 메이드노이드", "click 초기화");
        // All six cards return only if the tab, the search and the source filter are all cleared.
        Assert.Equal(6, Cards().Count);
        Assert.Contains(host.LastFrame, e => e.Kind == "textfield" && e.Text == "");
        Assert.Contains("출처: 전체", Texts());
    }

    [Fact]
    public void Job8_DetailsShowWeaponInfoCardAndCountedMaterials()
    {
        // The two stacks add up: 100 + 30 = 130, which the details compare against a need of 120.
        Run("spawn AlloySteel 100", "spawn AlloySteel 30");
        Open();
        Run("click 스카이랜서");
        List<string> texts = Texts();
        Assert.Contains("스카이 랜스", texts);
        Assert.Contains("레시피: 스카이랜서 배양", texts);
        Assert.Contains("130 / 120", texts);
        Assert.Contains("0 / 6", texts);
        Assert.Contains("외 2개 재료", texts);
        // The "and 2 more materials" line stands in for the hidden rows, so their "0 / 20" count
        // is not drawn.
        Assert.DoesNotContain("0 / 20", texts);
        Run("click i 2");
        // The info card window holds only the weapon label, its description and the close button.
        Assert.Equal(new[] { "스카이 랜스", "돌격용 긴 창입니다.", "X" }, Texts("Dialog_InfoCard"));
    }

    [Fact]
    public void MaterialRowsJoinAllowedDefsAndSumTheirStock()
    {
        Run("spawn BioGel 4", "spawn Duraplate 3");
        Open();
        Run("click 타이드워커");
        // Both allowed defs are named in one row, and their stock is summed: 4 + 3 = 7 against 10.
        Assert.Contains("생체 젤 / 강화판", Texts());
        Assert.Contains("7 / 10", Texts());
    }

    [Fact]
    public void StatusGoesNoRecipeThenResearchThenMaterials()
    {
        Open();
        Run("click 가디언");
        Assert.Contains("연구 필요", Texts());
        // Research changes nothing until the next "frame" redraws the status.
        Run("research AdvancedMaidFabrication", "frame");
        Assert.Contains("재료 부족", Texts());
        Run("spawn AlloySteel 80", "spawn CircuitParts 5", "spawn NeuralCore 1", "frame");
        Assert.Contains("지금 생산 가능", Texts());
        Assert.DoesNotContain("필요 연구에 도달하지 않았습니다.", Texts());
    }

    [Fact]
    public void Job9_ProducerMenuListsOnlyMechlinkedColonists()
    {
        Run("colonist Ann mechlink", "colonist Bob");
        Open();
        Run("click 생산자: 선택 필요");
        // Bob has no mechlink, so Ann is the only option.
        Assert.Equal(new[] { "Ann" }, Texts("FloatMenu"));
        Run("click Ann");
        Assert.Contains("생산자: Ann", Texts());
    }

    [Fact]
    public void ProducerMenuWithoutMechlinkHasOneDisabledOption()
    {
        Run("colonist Bob");
        Open();
        Run("click 생산자: 선택 필요", "click 메크링크 보유 림 없음");
        // The one option is dimmed, and clicking it leaves the producer unset.
        DrawnElement option = Assert.Single(host.LastFrame, e => e.Window == "FloatMenu");
        Assert.True(option.Dimmed);
        Assert.Contains("생산자: 선택 필요", Texts());
    }

    [Fact]
    public void Job10_RegisterAddsOneRestrictedBillAndCloses()
    {
        Run("colonist Ann mechlink");
        Open();
        Run("click 생산자: 선택 필요", "click Ann", "click 생산 등록");
        Bill_Production bill = Assert.IsType<Bill_Production>(Assert.Single(host.Gestator.BillStack.Bills));
        // The bill is one repeat-count bill of the housekeeper recipe, restricted to Ann.
        Assert.Equal(("Make_Maid_Housekeeper", "RepeatCount", 1, "Ann"), (bill.recipe.defName, bill.repeatMode.defName, bill.repeatCount, bill.PawnRestriction.LabelShortCap));
        Assert.Equal("하우스키퍼 배양 작업을 등록했습니다.", Assert.Single(Messages.Posted));
        // After registering, one message is posted and no window stays open.
        Assert.Empty(Find.WindowStack.Windows);
    }

    [Fact]
    public void RegisterDoesNothingWithoutProducerOrWithLockedRecipe()
    {
        Run("colonist Ann mechlink");
        Open();
        Run("click 생산 등록");
        // With no producer chosen, the button is dimmed and the click adds nothing.
        Assert.Contains(host.LastFrame, e => e.Text == "생산 등록" && e.Dimmed);
        // A locked card is selected and a producer is set, so only research still blocks
        // registering.
        Run("click 가디언", "click 생산자: 선택 필요", "click Ann", "click 필요 연구에 도달하지 않았습니다.");
        // The research banner pushes the button below the details' visible part; scroll to it.
        UI.Scroll(100f);
        // The frame is drawn after scrolling so the click lands on the button's new position.
        Run("frame", "click 생산 등록");
        Assert.Contains(host.LastFrame, e => e.Text == "생산자: Ann");
        // Even with Ann chosen, the locked recipe keeps the button dimmed, and no bill or extra
        // window appears.
        Assert.Contains(host.LastFrame, e => e.Text == "생산 등록" && e.Dimmed);
        Assert.Empty(host.Gestator.BillStack.Bills);
        Assert.Single(Find.WindowStack.Windows);
    }
}
