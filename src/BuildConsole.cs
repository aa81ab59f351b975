/*
 * Interactive console prompts for build scripts. It offers a menu of next versions or takes a
 * typed version, picks one of up to four labelled values by letter, and asks yes/no questions.
 * Each prompt loops and prints "Invalid Selection" until the input is acceptable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalmatianBuild
{
    public class BuildConsole
    {
        public Version PromptForVersionIncrement(Version previousVersion)
        {
            Version version;

            var versionMap = new Dictionary<string, Version>();
            versionMap.Add("A", new Version(previousVersion.Major, previousVersion.Minor, previousVersion.Build, previousVersion.Revision + 1));
            versionMap.Add("B", new Version(previousVersion.Major, previousVersion.Minor, previousVersion.Build + 1, 0));
            versionMap.Add("C", new Version(previousVersion.Major, previousVersion.Minor + 1, 0, 0));
            versionMap.Add("D", new Version(previousVersion.Major + 1, 0, 0, 0));
            versionMap.Add("E", previousVersion);

            Console.WriteLine("Current Version: {0}", previousVersion);
            Console.WriteLine();
            Console.WriteLine("A  Revision  {0}", versionMap["A"]);
            Console.WriteLine("B  Build     {0}", versionMap["B"]);
            Console.WriteLine("C  Minor     {0}", versionMap["C"]);
            Console.WriteLine("D  Major     {0}", versionMap["D"]);
            Console.WriteLine("E  Unchanged {0}", versionMap["E"]);
            Console.WriteLine("-or- enter the new version");

            while (true)
            {
                Console.Write("Select: ");
                string input = Console.ReadLine();

                // Letters match case-insensitively, so "c" selects the Minor bump.
                if (versionMap.ContainsKey(input.ToUpperInvariant()))
                {
                    version = versionMap[input.ToUpperInvariant()];
                    break;
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(input, @"^([0-9]+\.)([0-9]+\.)([0-9]+\.)?([0-9]+)$"))
                {
                    version = new Version(input);
                    break;
                }
                
                Console.WriteLine("Invalid Selection");
            }

            return version;
        }

        /// <summary>
        /// Each label/value pair is bound to a letter from A to D by position. A null or empty
        /// label hides that letter from the menu, but the letter is still accepted and returns its
        /// value, which is default(T) when none was given.
        /// </summary>
        public T Choose<T>(
            string labelA = null, T valueA = default(T),
            string labelB = null, T valueB = default(T),
            string labelC = null, T valueC = default(T),
            string labelD = null, T valueD = default(T),
            char defaultOption = ' ')
        {
            var labels = new List<string>() { labelA, labelB, labelC, labelD };
            var values = new List<T>() { valueA, valueB, valueC, valueD };
            bool endOfInput = false;

            // The letter shown is 'A' plus the position, so labelC is listed as C even when labelB
            // is hidden.
            for (byte i = 0; i < labels.Count; i++)
            {
                if(!string.IsNullOrEmpty(labels[i]))
                    Console.WriteLine("{0}  {1}", (char) ('A' + i), labels[i]);
            }

            while (true)
            {
                Console.Write("Select: ");
                string input = Console.ReadLine();

                // End of input takes defaultOption once; if that fails too, no answer can follow.
                if (input == null)
                {
                    if (endOfInput) throw new EndOfStreamException("End of input before a valid selection");
                    endOfInput = true;
                }

                // An empty line takes defaultOption. The default ' ' fails the A–Z check, so with
                // no default set an empty line is rejected.
                if (string.IsNullOrEmpty(input))
                    input = defaultOption.ToString();

                if (input.Length != 1)
                {
                    Console.WriteLine("Invalid Selection");
                    continue;
                }
                else if( input.ToUpperInvariant()[0] < 'A' || input.ToUpperInvariant()[0] > 'Z')
                {
                    Console.WriteLine("Invalid Selection");
                    continue;
                }

                // After the A–Z check idx is between 0 and 25. Only 0–3 (A–D) are accepted, so "E"
                // through "Z" are rejected.
                byte idx = (byte) (input.ToUpperInvariant()[0] - 'A');
                if (idx < 0 || idx >= labels.Count)
                {
                    Console.WriteLine("Invalid Selection");
                    continue;
                }

                return values[idx];
            }
        }

        /// <summary>
        /// Accepts Y, YES, N or NO in any case. Spaces are not trimmed, so " y" is rejected. End of
        /// input throws instead of asking again.
        /// </summary>
        public bool ChooseYesNo(string prompt)
        {
            while (true)
            {
                Console.Write("{0} [Y/N]: ", prompt);
                string resp = Console.ReadLine();
                if (resp == null) throw new EndOfStreamException("End of input before a Y or N answer");
                resp = resp.ToUpperInvariant();

                if (resp == "Y" || resp == "YES")
                    return true;

                if (resp == "N" || resp == "NO")
                    return false;

                Console.WriteLine("Invalid Selection");
            }
        }
    }
}
