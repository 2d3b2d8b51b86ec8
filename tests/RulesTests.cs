/*
 * Checks the rule classes on plain fact objects, without booting the game: storage planning, the
 * free-slot reserve, ground report text, settings panel layout, panel election, number parsing and
 * the JSON text parser. The helpers below build StackFacts and ChestFacts. A stack defaults to a
 * max of 50, quality 1 and world level 0.
 */
using System.Collections.Generic;
using Pelderia.Shared.Panel;
using TallaTro.Sorting;
using Xunit;

namespace TallaTro.Tests
{
    /// <summary>The rules the jobs rest on, each without the game.</summary>
    public class RulesTests
    {
        private static StackFacts Stack(string name, int stack, int max = 50, int quality = 1, int worldLevel = 0)
        {
            return new StackFacts { Name = name, Stack = stack, MaxStack = max, Quality = quality, WorldLevel = worldLevel };
        }

        /// <summary>
        /// The Id is what a Move refers to. Stacks keep the order given, and that order is what
        /// StackIndex counts in.
        /// </summary>
        private static ChestFacts Chest(int id, float distance, int emptySlots, params StackFacts[] stacks)
        {
            var chest = new ChestFacts { Id = id, Distance = distance, EmptySlots = emptySlots };
            chest.Stacks.AddRange(stacks);
            return chest;
        }

        [Fact]
        public void StorePlanner_TopsUpNearestFirst_ThenNewStacksOnlyWhereTheItemIsKept()
        {
            var chests = new List<ChestFacts>
            {
                Chest(0, 9f, 2, Stack("Wood", 45)),
                Chest(1, 3f, 0, Stack("Wood", 40)),
                Chest(2, 1f, 5, Stack("Stone", 10)),
            };

            // The plan for 80 wood works like this. Chest 1, the nearest one holding wood (3),
            // tops 40 up by 10, leaving 70. Chest 0 (9) tops 45 up by 5, leaving 65. Chest 2 is
            // nearer at 1 but holds only stone, so it gets nothing. Chest 1 has no empty slot, so
            // chest 0 takes new stacks, marked StackIndex -1, of 50 and then 15.
            List<Move> plan = StorePlanner.Plan(Stack("Wood", 80), chests);

            Assert.Equal(4, plan.Count);
            Assert.Equal(new Move { ChestId = 1, Amount = 10, StackIndex = 0 }, plan[0]);
            Assert.Equal(new Move { ChestId = 0, Amount = 5, StackIndex = 0 }, plan[1]);
            Assert.Equal(new Move { ChestId = 0, Amount = 50, StackIndex = -1 }, plan[2]);
            Assert.Equal(new Move { ChestId = 0, Amount = 15, StackIndex = -1 }, plan[3]);
        }

        [Fact]
        public void StorePlanner_KeepsOtherQualityAndWorldLevelApart_AndPlansNothingWithoutChests()
        {
            var chests = new List<ChestFacts> { Chest(0, 1f, 0, Stack("Sword", 1, 1, 2), Stack("Wood", 10, 50, 1, 3)) };

            // The sword's quality of 2 and the wood's world level of 3 both differ from a default
            // wood stack, so nothing is planned. A wood stack at world level 3 tops up stack index
            // 1. An empty chest list and a null one both give an empty plan.
            Assert.Empty(StorePlanner.Plan(Stack("Wood", 5), chests));
            Assert.Equal(new Move { ChestId = 0, Amount = 5, StackIndex = 1 }, StorePlanner.Plan(Stack("Wood", 5, 50, 1, 3), chests)[0]);
            Assert.Empty(StorePlanner.Plan(Stack("Wood", 5), new List<ChestFacts>()));
            Assert.Empty(StorePlanner.Plan(Stack("Wood", 5), null));
        }

        [Fact]
        public void Reserve_KeepsMoreEmptySlotsThanTheReserve()
        {
            // HasRoom is true only when the empty slots exceed the reserve: 9 > 8, but not 8. A
            // negative reserve of -4 still needs one empty slot: 1 passes, 0 does not.
            Assert.True(Reserve.HasRoom(9, 8));
            Assert.False(Reserve.HasRoom(8, 8));
            Assert.True(Reserve.HasRoom(1, -4));
            Assert.False(Reserve.HasRoom(0, -4));
        }

        [Fact]
        public void GroundReport_NamesEachReasonInOrder_AndTheHubOnlyWhenSomethingWantedAHome()
        {
            var tally = new GroundTally { TooFresh = 2, Homeless = 1, NotOurs = 3 };
            // The total is 1 + 3 + 2 = 6. The reasons come in a fixed order: homeless, held by
            // another machine, too fresh. The NoRoom phrase is added because something wanted a
            // home.
            Assert.Equal("  6 thing(s) left on the ground near (4, 7): 1 no chest keeps them, 3 held by another machine, "
                + "which will store them, 2 dropped too recently; the sorting chest has no slot to spare (KeepFreeSlots). Kinds: Wood, Stone.",
                GroundReport.Line(tally, HubAnswer.NoRoom, "(4, 7)", "Wood, Stone"));

            // With no homeless items, no hub phrase is added, even though the hub is paused. An
            // empty place reads "the chest". An empty tally gives an empty line.
            Assert.Equal("  2 thing(s) left on the ground near the chest: 2 dropped too recently.",
                GroundReport.Line(new GroundTally { TooFresh = 2 }, HubAnswer.Paused, "", ""));
            Assert.Equal("", GroundReport.Line(new GroundTally(), HubAnswer.NoRoom, "here", "Wood"));
            Assert.Equal("the sorting chest is paused", GroundReport.Said(HubAnswer.Paused));
            Assert.Equal("", GroundReport.Said(HubAnswer.Takes));
        }

        [Fact]
        public void PanelLayout_OrdersSectionsByLeadingNumber_AndTablesOnlyRecurringLines()
        {
            var inputs = new List<LayoutInput>
            {
                new LayoutInput { Section = "Misc", Key = "Zeta" },
                new LayoutInput { Section = "10 - Late", Key = "Alpha" },
                new LayoutInput { Section = "2 - Early", Key = "Wood.Max" },
                new LayoutInput { Section = "2 - Early", Key = "Wood.Min" },
                new LayoutInput { Section = "2 - Early", Key = "Stone.Max" },
                new LayoutInput { Section = "2 - Early", Key = "Beta", Order = 5 },
            };

            // Plain and Cells hold indices into the inputs. "2 - Early" sorts before "10 - Late"
            // by its number, and Misc comes last. Wood has both Max and Min, so it becomes the one
            // table line, with cells 2 and 3. Stone.Max (index 4) and Beta (index 5) stay plain,
            // with Beta first.
            List<LayoutSection> sections = PanelLayout.Build(inputs);

            Assert.Equal(new[] { "2 - Early", "10 - Late", "Misc" }, sections.ConvertAll(s => s.Name));
            LayoutSection early = sections[0];
            Assert.Equal(new[] { 5, 4 }, early.Plain);
            Assert.Equal(new[] { "Max", "Min" }, early.Table.Columns);
            LayoutLine wood = Assert.Single(early.Table.Lines);
            Assert.Equal("Wood", wood.Name);
            Assert.Equal(new[] { 2, 3 }, wood.Cells);
            // A key ending in a dot has an empty column part and is not split.
            Assert.False(PanelLayout.TrySplit("Wood.", out _, out _));
        }

        [Fact]
        public void PanelElection_HighestVersionWins_ThenTheFirstGuid()
        {
            Assert.Equal("b", PanelElection.Winner(new[] { new PanelCandidate { Guid = "a", Version = 4 }, new PanelCandidate { Guid = "b", Version = 5 } }));
            // Both versions are 5, and "a" wins although "c" is listed first. No candidates gives
            // an empty string.
            Assert.Equal("a", PanelElection.Winner(new[] { new PanelCandidate { Guid = "c", Version = 5 }, new PanelCandidate { Guid = "a", Version = 5 } }));
            Assert.Equal("", PanelElection.Winner(new PanelCandidate[0]));
        }

        [Fact]
        public void PanelNumbers_ReadCommaAsPoint_RefuseNaN_AndRoundAndClampSliders()
        {
            // Spaces are trimmed and a comma is read as the decimal point. Text with both
            // separators is refused, as are NaN and empty text.
            Assert.True(PanelNumbers.TryParseFloat(" 3,5 ", out float comma));
            Assert.Equal(3.5f, comma);
            Assert.False(PanelNumbers.TryParseFloat("1.000,5", out _));
            Assert.False(PanelNumbers.TryParseFloat("NaN", out _));
            Assert.False(PanelNumbers.TryParseFloat("", out _));
            // 2.345 comes back as 2.35 on a 0-10 slider, and 42.46 as 42.5 on a 0-100 slider. With
            // min 10 and max 0, 10.4 comes back as 10.
            Assert.Equal(2.35f, PanelNumbers.FromSlider(2.345f, 0f, 10f));
            Assert.Equal(42.5f, PanelNumbers.FromSlider(42.46f, 0f, 100f));
            Assert.Equal(10f, PanelNumbers.FromSlider(10.4f, 10f, 0f));
            Assert.Equal("3.5", PanelNumbers.Format(3.5f));
        }

        [Fact]
        public void TextsParse_ReadsStringsArraysAndEscapes_AndSkipsWhatIsNotText()
        {
            Dictionary<string, string[]> table = Texts.Parse(
                "{ \"a\": \"line\\none \\\"q\\\" \\u00e4\", \"n\": 12, \"list\": [\"x\", \"y\"] }");

            Assert.Equal(new[] { "line\none \"q\" \u00e4" }, table["a"]);
            Assert.Equal(new[] { "x", "y" }, table["list"]);
            Assert.False(table.ContainsKey("n"));
            Assert.Null(Texts.Parse("[1]"));
        }
    }
}
