/*
 * Builds an SVG string that lays out a protein sequence as a grid of letters, aminoAcidsPerRow to
 * a row, each residue 32 units across and 30 down. It adds N and C terminus signs, residue numbers
 * at row ends, optional highlights and fragment markers. GetSvg writes elements in paint order, so
 * later ones cover earlier ones: highlights first, then signs and letters, then fragment paths. A
 * highlight that redraws a letter in colour records its index in a shared set, and the letter loop
 * then skips that index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TopDown.MassSpectrometry;
using TopDown.Results;
using IIonType = TopDown.MassSpectrometry.IIonType;

namespace TopDown.Diagrams
{
    public class SvgGenerator
    {
        /// <summary>
        /// Generate the SVG for a given protein sequence and fragments.
        /// </summary>
        public string GetSvg(string sequence, int aminoAcidsPerRow, IEnumerable<IMatchedTheoreticalFragment> matches, IEnumerable<SvgHighlight> highlights = null)
        {
            StringBuilder sb = new StringBuilder();            
            sb.AppendLine("<svg xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" version=\"1.1\">");
     
            // Number of decimal digits in the sequence length, which widens the left margin for
            // the row labels: a length of 250 gives Log10 2.39, so colOffset 3 and xExtra 30.
            int colOffset = (int)Math.Log10(sequence.Length) + 1;
            int xExtra = 10 * colOffset;

            // These indices already have their letter drawn by a TextBackground highlight, so the
            // main loop draws no letter for them. Index -1 stands for the N terminus and
            // sequence.Length for the C terminus.
            HashSet<int> postProcessedHighlightIndices = new HashSet<int>();

            // first add highlights
            if (highlights != null)
            {              
                // Sorting by enum value puts Box before TextBackground before Cleavage, so boxes
                // lie beneath the recoloured letters and cleavage bars paint over earlier
                // highlights. OrderBy is stable, so input order holds within each type.
                foreach (SvgHighlight highlight in highlights.OrderBy(x => x.HighlightType))
                {
                    int index = highlight.Index;
                    // Any negative index with a Box draws the box at the fixed spot of the N sign
                    // rather than on the grid.
                    if (index < 0 && highlight.HighlightType == SvgHighlightType.Box)
                    {
                        // header box
                        sb.AppendLine(CreateHighlightBox(14, 12, 22, 23, highlight.Fill, highlight.Opacity));
                    }
                    else if (index == -1 && highlight.HighlightType == SvgHighlightType.TextBackground)
                    {
                        // Drawn bold in the highlight colour at the same spot where the plain N
                        // sign would otherwise go.
                        sb.AppendLine(CreateText(18, 30, highlight.Fill, "N"));
                        postProcessedHighlightIndices.Add(index);
                    }
                    else
                    {
                        // Same grid as the letter loop: with 10 per row and xExtra 20, index 23
                        // lands in column 4, row 3, giving x 148 and y 90, the text baseline.
                        int xIndex = (index % aminoAcidsPerRow + 1) * 32 + xExtra;
                        int yIndex = (index / aminoAcidsPerRow + 1) * 30;

                        // The C sign's highlight takes the grid slot of index sequence.Length. The
                        // continue keeps it from reading sequence[index], which would be out of
                        // range.
                        if(index == sequence.Length && highlight.HighlightType == SvgHighlightType.TextBackground)
                        {
                            sb.AppendLine(CreateText(xIndex, yIndex, highlight.Fill, "C"));
                            postProcessedHighlightIndices.Add(index);
                            continue;
                        }

                        if (highlight.HighlightType == SvgHighlightType.Cleavage)
                        {
                            // The 32-wide bar runs from 25 left to 7 right of this residue's x, so
                            // its middle falls in the gap between this residue and the one before.
                            sb.AppendLine(CreateHighlightCleavage(xIndex - 25, yIndex - 18, 22, 32, highlight.Fill, highlight.Opacity));
                        }
                        else if (highlight.HighlightType == SvgHighlightType.Box)
                        {                           
                            // Starts 4 left of the letter and 18 above its baseline, so the
                            // 23-wide, 22-high box surrounds the glyph.
                            sb.AppendLine(CreateHighlightBox(xIndex - 4, yIndex - 18, 22, 23, highlight.Fill, highlight.Opacity));
                        }
                        else if (highlight.HighlightType == SvgHighlightType.TextBackground)
                        {
                            sb.AppendLine(CreateText(xIndex, yIndex, highlight.Fill, sequence[index]));
                            postProcessedHighlightIndices.Add(index);
                        }
                    }
                }
            }
            
            // The plain N sign is drawn only when no TextBackground highlight at -1 has drawn it
            // already.
            if(postProcessedHighlightIndices.Contains(-1) == false)
            {
                // N Terminal sign
                sb.AppendLine(CreateTerminusText(18, 30, "#333", "N"));
            }

            for(int i = 0; i < sequence.Length; i++)
            {
                {
                    int xIndex = i % aminoAcidsPerRow + 1;
                    int xPosition = (xIndex) * 32 + xExtra;

                    int rowIndex = i / aminoAcidsPerRow + 1;
                    int yPosition = rowIndex * 30;

                    // Rows after the first get the 1-based number of their first residue,
                    // end-anchored at xExtra + 17, just left of column 1. For example, row 3 with
                    // 10 per row shows 21. With one residue per row this branch wins, so those
                    // rows get no right label.
                    if (xIndex == 1 && rowIndex > 1)
                    {
                        int leftSideAminoAcidLabel = (rowIndex - 1) * aminoAcidsPerRow + 1;
                        sb.AppendLine(CreateLabelText(xExtra + 32 - 15, yPosition, "#000", leftSideAminoAcidLabel));
                    }
                    else if (xIndex == aminoAcidsPerRow)
                    {
                        int rightSideAminoAcidLabel = rowIndex * aminoAcidsPerRow;
                        sb.AppendLine(CreateLabelText(aminoAcidsPerRow * 32 + 2 * (xExtra + 32 - 15), yPosition, "#000", rightSideAminoAcidLabel));
                    }

                    // A highlighted index already has its letter in the SVG
                    if (postProcessedHighlightIndices.Contains(i) == false)
                    {
                        sb.AppendLine(CreateText(xPosition, yPosition, "black", sequence[i]));
                    }

                    // After the last residue, the C sign goes one column further right on the same
                    // row, unless a TextBackground highlight at sequence.Length has drawn it.
                    if (i == sequence.Length - 1 && postProcessedHighlightIndices.Contains(sequence.Length) == false)
                    {
                        // C Terminal sign
                        sb.AppendLine(CreateTerminusText(xPosition + 32, yPosition, "#333", "C"));
                    }
                }
            }

            // fragments
            if (matches != null)
            {
                foreach (IMatchedTheoreticalFragment match in matches)
                {
                    int xIndex = match.CleavageSiteIndex % aminoAcidsPerRow + 1;
                    int yIndex = match.CleavageSiteIndex / aminoAcidsPerRow + 1;

                    // don't plot N-terminal fragments on the far left.
                    if(yIndex > 0 && xIndex == 1 && match.IonType.Terminus == TopDownProteomics.Proteomics.Terminus.N)
                    {
                        // An N-terminal fragment in column 1 moves past the end of the previous
                        // row: with 10 per row, index 20 goes from column 1 of row 3 to column 11
                        // of row 2.
                        xIndex = aminoAcidsPerRow + 1;
                        yIndex -= 1;
                    }
                    
                    // The origin is 14 left of the residue's x and 16 above its baseline. The
                    // shape's points, 0 to 10 across and 0 to 20 down, are added to it, so the
                    // marker sits just left of the letter.
                    sb.AppendLine(CreateFragment(32 * xIndex + xExtra - 14, yIndex * 30 - 16, match));
                }
            }             

            sb.Append("</svg>");
            
            return sb.ToString();
        }

        private string CreateTerminusText(int x, int y, string fill, object value)
        {
            return $"<text x=\"{x}\" y=\"{y}\" font-family=\"Courier New\" font-size=\"24\" fill=\"{fill}\">{value}</text>";
        }

        private string CreateLabelText(int x, int y, string fill, object value)
        {
            return $"<text x=\"{x}\" y=\"{y}\" font-family=\"Courier New\" font-size=\"20\" font-weight=\"bold\" fill=\"{fill}\" opacity=\"0.3\" text-anchor=\"end\">{value}</text>";
        }

        private string CreateText(int x, int y, string fill, object value)
        {
            return $"<text x=\"{x}\" y=\"{y}\" font-family=\"Courier New\" font-size=\"24\" font-weight=\"bold\" fill=\"{fill}\">{value}</text>";
        }

        private string CreateFragment(int x, int y, IMatchedTheoreticalFragment match)
        {
            // A combination of ion pair and terminus without a shape yields an empty string, which
            // still leaves a blank line in the output.
            var points = GetFragmentPoints(match.IonType);

            if (points == null || points.Count < 1)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            // A match that carries its own colour uses it for stroke and fill; any other match is
            // coloured by its ion pair.
            if (match is IMatchedTheoreticalFragmentColor color)
            {
                sb.Append($"<path stroke=\"{color.GetHexColorCode()}\" fill=\"{color.GetHexColorCode()}\" d=\"");
            }
            else
            {
                sb.Append($"<path stroke=\"{GetFragmentColor(match.IonType)}\" fill=\"{GetFragmentColor(match.IonType)}\" d=\"");
            }
            
            // M starts the path at the first point, each L draws a straight line to the next
            // point, and Z closes the outline back to the start.
            sb.Append($"M{points[0].Item1 + x}, {points[0].Item2 + y} ");
            for (int i = 1; i < points.Count; i++)
            {
                sb.Append($"L{points[i].Item1 + x}, {points[i].Item2 + y} ");
            }
            sb.Append("Z\" />");

            return sb.ToString();
        }

        private IList<Tuple<int, int>> GetFragmentPoints(IIonType ionType)
        {

            var ionPair = ionType.IonPair;
            var terminus = ionType.Terminus;

            // N-terminal shapes are a bar at x 4 to 6 with a hook to the left at the top.
            // C-terminal shapes are the same bar with a hook to the right at the bottom. AX and BY
            // hooks slope, while CZ hooks are flat.
            if ((ionPair == IonPair.AX || ionPair == IonPair.BY) && terminus == TopDownProteomics.Proteomics.Terminus.N)
            {
                return new[] {
                      new Tuple<int, int>(0, 0),
                      new Tuple<int, int>(6, 2),   
                      new Tuple<int, int>(6, 18),  
                      new Tuple<int, int>(4, 18),
                      new Tuple<int, int>(4, 4),
                      new Tuple<int, int>(0, 2)
                };
            }
            else if((ionPair == IonPair.AX || ionPair == IonPair.BY) && terminus == TopDownProteomics.Proteomics.Terminus.C)
            {
                return new[] {                    
                      new Tuple<int, int>(4, 3),
                      new Tuple<int, int>(4, 18),
                      new Tuple<int, int>(10, 20),  
                      new Tuple<int, int>(10, 18),   
                      new Tuple<int, int>(6, 16),
                      new Tuple<int, int>(6, 3)
                };
            }
            else if(ionPair == IonPair.CZ && terminus == TopDownProteomics.Proteomics.Terminus.N)
            {
                return new[] {
                      new Tuple<int, int>(0, 0),
                      new Tuple<int, int>(6, 0),
                      new Tuple<int, int>(6, 18),
                      new Tuple<int, int>(4, 18),
                      new Tuple<int, int>(4, 2),
                      new Tuple<int, int>(0, 2)
                };
            }
            else if(ionPair == IonPair.CZ && terminus == TopDownProteomics.Proteomics.Terminus.C)
            {
                return new [] {                    
                      new Tuple<int, int>(4, 0),
                      new Tuple<int, int>(4, 18),                  
                      new Tuple<int, int>(10, 18),
                      new Tuple<int, int>(10, 16),
                      new Tuple<int, int>(6, 16),
                      new Tuple<int, int>(6, 0)
                };
            }
            else
            {
                return null;
            }
        }

        private string GetFragmentColor(IIonType ionType)
        {
            if(ionType.IonPair == IonPair.AX)
            {
                return "green";
            }
            else if(ionType.IonPair == IonPair.BY)
            {
                return "blue";
            }
            else if(ionType.IonPair == IonPair.CZ)
            {
                return "red";
            }
            else
            {
                return "black";
            }
        }

        private string CreateHighlightBox(int x, int y, int height, int width, string fill, double opacity)
        {
            // The invariant culture keeps a decimal point, so 0.5 is never written as 0,5 under
            // other locales. The parameters take height before width.
            return $"<rect x=\"{x}\" y=\"{y}\" rx=\"5\" ry=\"5\" width=\"{width}\" height=\"{height}\" style=\"fill:{fill};opacity:{opacity.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" />";
        }

        private string CreateHighlightCleavage(int x, int y, int height, int width, string fill, double opacity)
        {
            return $"<rect x=\"{x}\" y=\"{y}\" rx=\"0\" ry=\"0\" width=\"{width}\" height=\"{height}\" style=\"fill:{fill};opacity:{opacity.ToString(System.Globalization.CultureInfo.InvariantCulture)}\" />";
        }      
    }
}
