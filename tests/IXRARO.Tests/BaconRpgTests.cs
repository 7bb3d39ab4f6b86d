/*
 * Drives the skill menu and the level-up notification through their own methods, then reads back
 * the Korean text left in their TextMeshPro fields. The first test checks the fixture's start-up
 * log for the patch count before any text, so a missing patch fails early. Menu gives each test a
 * fresh SkillMenu whose four labels are child objects.
 */
using BaconRPG;
using BaconShared;
using TMPro;
using UnityEngine;
using Xunit;

namespace IXRARO.Tests
{
    // BaconRPG's text, through the writes that Awake redirected in its assembly.
    [Collection("Plugin")]
    public sealed class BaconRpgTests
    {
        /// <summary>
        /// Kept only so the first test can read the start-up log that the fixture captured.
        /// </summary>
        readonly PluginFixture fixture;

        public BaconRpgTests(PluginFixture fixture) { this.fixture = fixture; }

        static SkillMenu Menu()
        {
            SkillMenu menu = new GameObject("Skill menu").AddComponent<SkillMenu>();
            menu.title = ExtensionSlotTests.Under<TextMeshProUGUI>(menu.gameObject);
            menu.level = ExtensionSlotTests.Under<TextMeshProUGUI>(menu.gameObject);
            menu.points = ExtensionSlotTests.Under<TextMeshProUGUI>(menu.gameObject);
            menu.skills = ExtensionSlotTests.Under<TextMeshProUGUI>(menu.gameObject);
            return menu;
        }

        [Fact]
        public void SkillMenuAndLevelUpTipAreShownInKorean()
        {
            // The count of two ties the test to both display writes being patched, not just one.
            Assert.Contains("BaconRPG Korean UI: 2 display-write methods patched", fixture.StartLog);
            SkillMenu menu = Menu();
            menu.Refresh("Skill Tree", 5, 12, new[] { "Strength", "Fishing" });
            Assert.Equal(new[] { "스킬 트리", "레벨 5", "<color=yellow>스킬 포인트: 12</color>", "1. 힘\n2. Fishing" },
                new[] { menu.title.text, menu.level.text, menu.points.text, menu.skills.text });
            // The HUD is made before LevelUp runs, and the tip header and body are read back from
            // it afterwards.
            HUDManager hud = HudTests.Hud();
            Notifications.LevelUp(6);
            Assert.Equal("레벨 업! / 레벨 6 달성", hud.tipsPanelHeader.text + " / " + hud.tipsPanelBody.text);
        }

        [Fact]
        public void TextRulesKeepPlayerNamesSpacingTagsAndSeparatorsAndMatchUpperCaseLabels()
        {
            SkillMenu menu = Menu();
            // Each pair is a title and its expected result: upper case still matches, outer spaces
            // and the · separator are kept, only the words inside rich-text tags change, and null
            // comes back as null.
            foreach (string[] pair in new[] {
                new[] { "SKILL TREE", "스킬 트리" },
                new[] { "LEVEL 9", "레벨 9" },
                new[] { "  Agility ", "  민첩 " },
                new[] { "Strength·Stamina", "힘·지구력" },
                new[] { "<b>Strength</b> and <i>Agility</i>", "<b>힘</b> and <i>민첩</i>" },
                new string[] { null, null } })
            {
                menu.Refresh(pair[0], 1, 0, new string[0]);
                Assert.Equal(pair[1], menu.title.text);
            }
            // With a crew member named like a skill, that word stays English in both the title and
            // the skills list, so a player name takes precedence over the translation; EndRound in
            // finally clears the static round objects even when an assertion fails.
            FixTests.Crew("Strength");
            try
            {
                menu.Refresh("Strength", 1, 0, new[] { "Strength" });
                Assert.Equal("Strength / 1. Strength", menu.title.text + " / " + menu.skills.text);
            }
            finally { FixTests.EndRound(); }
            // Once the round is cleared, the same word is translated again.
            menu.Refresh("Strength", 1, 0, new string[0]);
            Assert.Equal("힘", menu.title.text);
        }
    }
}
