using System.Collections.Generic;
using System.IO;

namespace TopDown.IO.UniProt
{
    /// <summary>
    /// Reads the UniProt controlled vocabulary of post-translational modifications (ptmlist.txt):
    /// records of two-letter-coded lines ("ID   N-acetylalanine", "DR   RESID; AA0041.",
    /// "DR   PSI-MOD; MOD:00050.") ended by "//". Text outside records (the file's header) is skipped.
    /// </summary>
    public class UniprotPtmListParser
    {
        public IEnumerable<UniprotPostTranslationalModification> ParsePtmList(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                UniprotPostTranslationalModification current = null;
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("ID   "))
                    {
                        current = new UniprotPostTranslationalModification { Identifier = line.Substring(5).Trim() };
                    }
                    else if (line.StartsWith("//"))
                    {
                        if (current != null)
                        {
                            yield return current;
                        }

                        current = null;
                    }
                    else if (current != null && line.StartsWith("DR   "))
                    {
                        // "DR   PSI-MOD; MOD:00050." gives database "PSI-MOD" and id "MOD:00050".
                        string[] parts = line.Substring(5).Split(';');

                        if (parts.Length > 1)
                        {
                            string id = parts[1].Trim().TrimEnd('.');

                            switch (parts[0].Trim())
                            {
                                case "RESID":
                                    current.Resid = id;
                                    break;
                                case "PSI-MOD":
                                    current.PsiMod = id;
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
