/*
 * Drives BuildConsole prompts by replacing Console.In with scripted answers and Console.Out with a
 * StringWriter, then restoring both in Dispose so later tests get the real console back. Answer
 * must run before each prompt because it installs that prompt's input. The output writer is shared
 * by every prompt in a test, so the count of "Invalid Selection" adds up across them.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class BuildConsoleTests : IDisposable
    {
        private readonly TextReader m_SavedIn = Console.In;
        private readonly TextWriter m_SavedOut = Console.Out;
        private readonly StringWriter m_Output = new StringWriter();

        private BuildConsole Answer(string input)
        {
            Console.SetIn(new StringReader(input));
            Console.SetOut(m_Output);
            return DalmatianTools.Console;
        }

        private int InvalidSelections
        {
            get { return Regex.Matches(m_Output.ToString(), "Invalid Selection").Count; }
        }

        public void Dispose()
        {
            Console.SetIn(m_SavedIn);
            Console.SetOut(m_SavedOut);
        }

        [Fact]
        public void PromptForVersionIncrement_TakesALetterOrATypedVersion()
        {
            Assert.Equal(new Version(1, 2, 4, 0), Answer("b\n").PromptForVersionIncrement(new Version(1, 2, 3, 4)));
            Assert.Equal(new Version(2, 0, 1), Answer("2.0.1\n").PromptForVersionIncrement(new Version(1, 2, 3, 4)));
            Assert.Contains("B  Build     1.2.4.0", m_Output.ToString());
        }

        [Fact]
        public void PromptForVersionIncrement_AsksAgainAfterAnInvalidAnswer()
        {
            Assert.Equal(new Version(1, 2, 3, 5), Answer("Z\nA\n").PromptForVersionIncrement(new Version(1, 2, 3, 4)));
            Assert.Equal(1, InvalidSelections);
        }

        [Fact]
        public void PromptForVersionIncrement_RejectsATypoThatHoldsAVersion()
        {
            // 1.2.3.4.5 has five parts and v1.2.3 has a prefix, so both are rejected; E then
            // returns the version passed in.
            Assert.Equal(new Version(1, 2, 3, 4), Answer("1.2.3.4.5\nv1.2.3\nE\n").PromptForVersionIncrement(new Version(1, 2, 3, 4)));
            Assert.Equal(2, InvalidSelections);
        }

        [Fact]
        public void Choose_TakesTheDefaultOnAnEmptyAnswer()
        {
            // With two options the letters are A and B; E is invalid, and the empty line takes
            // default B, giving 2.
            Assert.Equal(2, Answer("E\n\n").Choose("One", 1, "Two", 2, defaultOption: 'B'));
            Assert.Equal(1, InvalidSelections);
            Assert.Contains("A  One", m_Output.ToString());

            // End of input with no valid default throws rather than asking forever.
            Assert.Throws<AggregateException>(() => Task.Run(() => Answer("").Choose("One", 1)).Wait(5000));
        }

        [Fact]
        public void ChooseYesNo_AcceptsYesAndNoInAnyCase()
        {
            // Answers are matched without regard to case, so yEs is true and maybe is invalid.
            Assert.True(Answer("maybe\nyEs\n").ChooseYesNo("Release"));
            Assert.False(Answer("N\n").ChooseYesNo("Release"));
            Assert.False(Answer("no\n").ChooseYesNo("Release"));
            Assert.Equal(1, InvalidSelections);
            // After maybe is rejected the input ends, and the throw inside the task reaches the
            // test wrapped in AggregateException by Wait. A timeout would make Wait return false
            // instead, failing the assertion.
            Assert.Throws<AggregateException>(() => Task.Run(() => Answer("maybe\n").ChooseYesNo("Release")).Wait(5000));
        }
    }
}
