/*
 * Indexes an experiment file by scanning its raw characters rather than parsing its XML, so that
 * single experiments can later be read and parsed on their own. GetExperimentIdsAndBuildIndex
 * walks the text once through TrackingTextReader, which counts every character consumed. For each
 * ms-ms_experiment element it records start and end offsets in a private dictionary keyed by
 * experiment id, and it yields a summary as each closing tag is reached. GetExperiment then seeks
 * to those offsets, reads the span and hands that text to PufParser.ParseExperiment. The index
 * holds only what enumeration has reached, so GetExperiment must follow enumeration past the ids
 * it asks for.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

#endregion

namespace TopDown.IO
{
    /// <summary>
    /// Instances are stateful: one enumeration fills the index and GetExperiment reads it, and each
    /// call reopens the file at FilePath.
    /// </summary>
    public class PufLocator
    {
        public PufLocator(string filePath)
        {
            FilePath = filePath;
            ExperimentIndex = new Dictionary<int, ExperimentBounds>();
        }

        public string FilePath { get; set; }
        /// <summary>
        /// Keyed by experiment id, with inclusive character offsets counted from the start of the
        /// file; cleared when each new enumeration starts.
        /// </summary>
        private Dictionary<int, ExperimentBounds> ExperimentIndex { get; set; }

        /// <summary>
        /// An iterator: nothing runs until the caller starts enumerating, not even the Clear or the
        /// file open, and the file stays open until enumeration ends or the enumerator is disposed.
        /// Each experiment's bounds are complete when its info is yielded, though the last one's
        /// end is rewritten if the scan reaches end of file.
        /// </summary>
        public IEnumerable<PufLocatorExperimentInfo> GetExperimentIdsAndBuildIndex()
        {
            ExperimentIndex.Clear();
            using (Stream fs = File.OpenRead(FilePath))
            {
				using (var sr = new StreamReader(fs))
				{
					using (var tracker = new TrackingTextReader(sr))
					{	
						var buffer = new char[17];
                        // Holds the four characters after each '<', which choose the branch below;
                        // reading them advances the tracker by four.
                        var nextCharacters = new char[4];
                        ExperimentBounds previousBounds = null;
                        // Per-experiment flags, reset at each experiment start. The first '<frag'
                        // opening tag sets the method flag and the second sets the list flag, and
                        // '<mass' tags count as intact masses only between the two. Closing tags
                        // begin with '/', so they never match these.
                        var foundFragmentationMethod = false;
                        var foundFragmentList = false;
                        var foundSearchResults = true;

                        var intacts = new List<double>();
                        // Stays -1 until the first experiment start tag has been parsed.
                        int currentId = -1;

						while (true)
                        {
							// Each call adds one to Position, so afterwards Position equals this
							// character's zero-based index plus one.
							var nextCharacter = tracker.Read();
							if (nextCharacter < 0)
								break;
                            
							if (nextCharacter == '<')
                            {
                                // Consumes the next four characters; Position is now the index of
                                // '<' plus five.
                                tracker.ReadBlock(nextCharacters, 0, 4);

                                if(nextCharacters[0] == 'm' && nextCharacters[1] == 's' && nextCharacters[2] == '-' && nextCharacters[3] == 'm')
                                {
									// Worked example: with '<' at index 100, Position is 105 here,
									// so position is 101. The new start below is then 100, and the
									// previous experiment ends at 99, the character just before
									// this tag.
									long position = tracker.Position - 4;
                                    tracker.Read(buffer, 0, 17); // Scan forward past 'ms-ms_experiment id="'.
                                    var line = tracker.ReadLine();
                                    if (line != null)
                                    {
                                        // The id is the text before the first double quote on the
                                        // rest of the line; non-numeric text makes Convert.ToInt32
                                        // throw.
                                        currentId = Convert.ToInt32(line.Substring(0, line.IndexOf('"')));

                                        if (previousBounds != null)
                                            previousBounds.EndPosition = (position - 2);

                                        // we start on the carrot pointing at our tag
                                        previousBounds = new ExperimentBounds(position - 1, 0);
                                        // Dictionary.Add throws on a repeated id, which ends the
                                        // enumeration with an exception.
                                        ExperimentIndex.Add(currentId, previousBounds);

                                        foundFragmentationMethod = false;
                                        foundFragmentList = false;
                                        foundSearchResults = false;
                                    }

                                }
                                else if(nextCharacters[0] == 'f' && nextCharacters[1] == 'r' && nextCharacters[2] == 'a' && nextCharacters[3] == 'g')
                                {
                                    if(!foundFragmentationMethod)
                                    {
                                        foundFragmentationMethod = true;
                                    }
                                    else if(!foundFragmentList)
                                    {
                                        foundFragmentList = true;
                                    }
                                }
                                else if(foundFragmentationMethod && !foundFragmentList && nextCharacters[0] == 'm' && nextCharacters[1] == 'a' && nextCharacters[2] == 's' && nextCharacters[3] == 's')
                                {
                                    var line = tracker.ReadLine();
                                    if(line != null)
                                    {
                                        var startIndex = line.IndexOf('>') + 1;
                                        // Takes the text between the first '>' and the last '<' on
                                        // the line. Parsing uses the invariant culture, and bad text
                                        // throws.
                                        var mass = Convert.ToDouble(line.Substring(startIndex, line.LastIndexOf('<') - startIndex), CultureInfo.InvariantCulture);
                                        if(mass != 0.0)
                                        {
                                            intacts.Add(mass);
                                        }
                                    }
                                }
                                else if(nextCharacters[0] == 'r' && nextCharacters[1] == 'e' && nextCharacters[2] == 's' && nextCharacters[3] == 'u')
                                {
                                    // Any '<resu' tag seen after the current experiment's start
                                    // marks that experiment as having search results.
                                    foundSearchResults = true;
                                }
                                else if(nextCharacters[0] == '/')
                                {
                                    // Any closing tag that begins with '/ms-' ends the current
                                    // experiment.
                                    if(nextCharacters[1] == 'm')
                                    {
                                        if(nextCharacters[2] == 's')
                                        {
                                            if(nextCharacters[3] == '-')
                                            {
                                                var id = new PufLocatorExperimentInfo(currentId);
                                                // ToArray copies the list, so the Clear after the
                                                // yield does not empty the array the caller
                                                // received.
                                                id.IntactMasses = intacts.ToArray();
                                                id.HasSearchResults = foundSearchResults;
                                                // Set here so GetExperiment can read this experiment
                                                // once its id is yielded: the end the next start
                                                // gives in a file laid out as PufWriter writes it
                                                // (this closing tag, a line break, two spaces).
                                                previousBounds.EndPosition = tracker.Position + 16;

                                                yield return id;

                                                // Runs only when the caller asks for the next item,
                                                // which clears the list before the next experiment's
                                                // masses are collected.
                                                intacts.Clear();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Reached only when the scan hits end of file, and so only if the caller
                        // enumerates that far. The last experiment's end is then taken from the
                        // stream length in place of the closing-tag rule.
                        if (previousBounds != null)
                            previousBounds.EndPosition = (fs.Length - 12);
                    }
                }
            }
        }

        /// <summary>
        /// The id must already be indexed by an enumeration that has passed its closing tag. An
        /// unknown id makes the dictionary indexer throw KeyNotFoundException, and before the close
        /// the end is still 0.
        /// </summary>
        public PufExperiment GetExperiment(int id)
        {
            using (Stream fs = File.OpenRead(FilePath))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    ExperimentBounds bounds = ExperimentIndex[id];
                    // The StreamReader has read nothing yet, so seeking the underlying stream here
                    // decides where its first read begins; the stored character counts are used as
                    // byte offsets.
                    fs.Seek(bounds.StartPosition, SeekOrigin.Begin);

                    // Both ends are inclusive: start 100 and end 149 give 50 characters.
                    int count = (int) (bounds.EndPosition - bounds.StartPosition + 1);
                    char[] buffer = new char[count];
                    sr.Read(buffer, 0, count);

                    string xml = new string(buffer);
                    var parser = new PufParser();

                    // The span holds one ms-ms_experiment element, which ParseExperiment reads as
                    // the root of the text.
                    return parser.ParseExperiment(xml);
                }
            }
        }

        /// <summary>
        /// Inclusive start and end character offsets of one experiment; the end stays 0 until the
        /// scan sets it.
        /// </summary>
        private class ExperimentBounds
        {
            public ExperimentBounds(long start, long end)
            {
                StartPosition = start;
                EndPosition = end;
            }

            public long StartPosition { get; set; }
            public long EndPosition { get; set; }
        }

        /// <summary>
        /// Counts characters through the single-character Read only. TextReader's base ReadBlock,
        /// Read(char[], int, int) and ReadLine call that method once per character, so they are
        /// counted too, while Peek leaves the count unchanged.
        /// </summary>
        private class TrackingTextReader : TextReader
        {
			private readonly StreamReader _baseReader;
			/// <summary>
			/// Number of Read calls made, including the last one, which returns -1 at end of
			/// stream.
			/// </summary>
			private int _position;

			public TrackingTextReader(StreamReader baseReader)
			{
				_baseReader = baseReader;
			}

			public override int Read()
			{
				_position++;
				return _baseReader.Read();
			}

			public override int Peek()
			{
				return _baseReader.Peek();
			}

			public int Position
			{
				get { return _position; }
			}

			public bool EndOfStream
			{
				get { return _baseReader.EndOfStream; }
			}
        }

    }

    /// <summary>
    /// Summary yielded for each experiment by the scan: its id, the non-zero masses found between
    /// its first two '&lt;frag' tags, and whether a '&lt;resu' tag appeared inside it.
    /// </summary>
    public class PufLocatorExperimentInfo
    {
        public PufLocatorExperimentInfo(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
        public double[] IntactMasses { get; set; }
        public bool HasSearchResults { get; set; }
    }
}
