/*
 * Keeps a seasonal high-score table ranked by combined score, plus a short list of local player
 * records, and stores both through the GameFile base. SetScore adds or raises a row, slides it up
 * to its rank and then removes repeated names. To merge another table, call Import once and then
 * UpdateImport every frame. Each call does a bounded number of steps into a scratch buffer; when
 * the buffer is full it is swapped in, cleaned and written. The last row of the table is reserved
 * for a player with no rank, and both Read and the merge reset it to Empty.
 */
using System;
using System.Linq;

using ChiseDrive.Storage;

namespace GunsLoaded.UserInterface
{
    public class Leaderboard : GameFile
    {
        #region Const
        /// <summary>
        /// Row count of the ranked table and of its scratch buffer. The final row is the reserved
        /// slot that PlayerScore writes.
        /// </summary>
        public const int MaxList = 2001;
        const int MaxLocal = 10;
        public const int TopAce = 250;
        public const int Ace = 500;
        /// <summary>
        /// Written as the first int of every saved file. Read deletes files with another value, and
        /// Import refuses tables whose Season differs.
        /// </summary>
        const int CurrentSeason = 1;
        #endregion

        #region Variables        
        /// <summary>
        /// Merge cursors: the next scratchData row to fill, and the next unread row of SaveData and
        /// of the imported table. Import resets all three to zero.
        /// </summary>
        int scratchIndex;
        int localIndex;
        int importIndex;
        /// <summary>
        /// The table being merged. It is non-null exactly while a merge is running, and Import
        /// ignores new requests until UpdateImport clears it.
        /// </summary>
        Leaderboard import;
        #endregion

        #region Properties
        /// <summary>
        /// True after every UpdateImport call that advanced a merge, false once no merge is
        /// pending.
        /// </summary>
        public bool HasChanged { get; set; }

        public StoreableElement[] ScratchData { get { return scratchData; } }
        #endregion
        
        #region Storage
        /// <summary>
        /// Ranked rows, highest Composite first when filled through SetScore or a merge; Empty rows
        /// mark unused slots. The field is public, so a caller may assign another array, which
        /// ResizeExistingData brings back to MaxList rows.
        /// </summary>
        public StoreableElement[] SaveData = new StoreableElement[MaxList];
        StoreableElement[] scratchData = new StoreableElement[MaxList];
        /// <summary>
        /// Per-player records kept beside the ranking. PlayerScore falls back to them and
        /// SetPlayerScore raises them.
        /// </summary>
        public StoreableElement[] LocalData = new StoreableElement[MaxLocal];
        int Season = CurrentSeason;

        /// <summary>
        /// With empty false, the first row is seeded with a default entry whose three scores sum to
        /// 900000.
        /// </summary>
        public Leaderboard(string title, bool empty) : base(title, "Leaderboard")
        {
            ClearList();

            if (!empty)
            {
                SaveData[0].name = "SkyCaptain";
                SaveData[0].score1 = 300000;
                SaveData[0].score2 = 300000;
                SaveData[0].score3 = 300000;
            }

            CullDuplicateEntries();
            BuildScoreList();
        }

        /// <summary>
        /// Keeps only the first row for each name and blanks later ones, so on a ranked table the
        /// best position survives. Rows with a null name become Empty. Every pair is compared,
        /// about two million comparisons for 2001 rows.
        /// </summary>
        public void CullDuplicateEntries()
        {
            for (int x = 0; x < SaveData.Length; x++)
            {
                for (int y = x + 1; y < SaveData.Length; y++)
                {
                    if (SaveData[x] == SaveData[y])
                        SaveData[y] = StoreableElement.Empty;
                }

                if (SaveData[x].name == null)
                    SaveData[x] = StoreableElement.Empty;
            }
        }

        /// <summary>
        /// One table row. Equality with another row or with a string looks only at name, so rows
        /// with the same name but different scores count as equal, and Empty is recognised by its
        /// name alone.
        /// </summary>
        public struct StoreableElement
        {
            public string name;
            public int score1;
            public int score2;
            public int score3;

            public StoreableElement(string name)
            {
                this.name = name;
                score1 = 0;
                score2 = 0;
                score3 = 0;
            }

            /// <summary>
            /// Ranking key: scores of 100, 200 and 300 give 600.
            /// </summary>
            public int Composite { get { return score1 + score2 + score3; } }

            public static bool operator ==(StoreableElement lhs, StoreableElement rhs)
            {
                return (lhs.name == rhs.name);
            }

            public static bool operator !=(StoreableElement lhs, StoreableElement rhs)
            {
                return (lhs.name != rhs.name);
            }

            public static bool operator ==(StoreableElement lhs, string rhs)
            {
                return (lhs.name == rhs);
            }

            public static bool operator !=(StoreableElement lhs, string rhs)
            {
                return (lhs.name != rhs);
            }

            /// <summary>
            /// Name followed by Composite with no separator, so a row named Pilot scoring 100, 200
            /// and 300 gives Pilot600.
            /// </summary>
            public override string ToString()
            {
                return name + Composite;
            }

            /// <summary>
            /// Raises each score independently to the larger of the two rows, so (10, 50, 30)
            /// against (20, 40, 30) becomes (20, 50, 30). Throws when the names differ. As a struct
            /// method it changes only the variable it is called on: an array element is updated in
            /// place, a copy is not written back.
            /// </summary>
            public void CompareSetHighest(StoreableElement data)
            {
                if (this.name != data.name)
                    throw new Exception("Stomping Data with CompareSetHighest");

                this.score1 = this.score1 > data.score1 ? this.score1 : data.score1;
                this.score2 = this.score2 > data.score2 ? this.score2 : data.score2;
                this.score3 = this.score3 > data.score3 ? this.score3 : data.score3;
            }

            /// <summary>
            /// Filler for unused rows: name Empty and all scores zero.
            /// </summary>
            public static StoreableElement Empty = new StoreableElement("Empty");
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only records the table and resets the cursors. The merge itself runs over later
        /// UpdateImport calls and blanks rows of the imported table in place as it goes.
        /// </summary>
        public void Import(Leaderboard leaderboard)
        {
            if (import != null)
                return;

            if (leaderboard.Season != this.Season)//We do not handle ranks doing a season reset.
                return;
            
            scratchIndex = 0;
            localIndex = 0;
            importIndex = 0;
            import = leaderboard;
        }

        /// <summary>
        /// Moves an already listed name up to the first row with a lower Composite, folding the
        /// stored row's best scores into the moved copy. Example: composites 900, 500 and 300, with
        /// a 600 score for the name at row 2, give insertion 1 and removal 2, and the result is
        /// 900, 600, 500. A name not in the table, or one that would not move up, leaves the table
        /// untouched.
        /// </summary>
        private void MergeScore(StoreableElement score)
        {
            int insertionIndex = -1;//Where score shows on this list
            int removalIndex = -1;//Where score is on this list.
            for (int x = 0; x < MaxList; x++)
            {
                //Remove Me if you saw me yourself
                if (SaveData[x] == score)
                    removalIndex = x;

                //Figure out where to insert if you're higher than me
                if (insertionIndex == -1)
                {
                    insertionIndex = (score.Composite > SaveData[x].Composite) ? x : -1;
                }

                //Break if you've found both.
                if (insertionIndex != -1 && removalIndex != -1)
                    break;
            }

            if (removalIndex != -1)
                score.CompareSetHighest(SaveData[removalIndex]);

            if (insertionIndex != -1 && insertionIndex < removalIndex)
            {
                //Shift all the scores from the Removal point to the Insertion point up.
                for (int s = removalIndex; s > insertionIndex; s--)
                {
                    SaveData[s] = SaveData[s - 1];
                }

                //Insert Me!!!!
                SaveData[insertionIndex] = score;
            }
        }

        /// <summary>
        /// Advances a pending merge by at most 20 rows per call, so a full 2001-row table needs 101
        /// calls. Rows are taken in descending Composite order, like merging two sorted lists.
        /// Before a row is copied, the same name is blanked in the unread part of the other table
        /// so each name appears once.
        /// </summary>
        public void UpdateImport()
        {
            if (import == null)
            {
                HasChanged = false;
                return;
            }

            int stepCounter = 20;


            while (scratchIndex < scratchData.Length && stepCounter > 0)
            {
                // The local row is taken while ranked local rows remain (the reserved last row is
                // not one) and either the import is used up or the local Composite is at least the
                // import's, so ties put the local row first.
                if (localIndex < SaveData.Length - 1 && ((importIndex >= import.SaveData.Length) || SaveData[localIndex].Composite >= import.SaveData[importIndex].Composite))//Copy Local to Scratch
                {
                    //Local Elements that have not been added may seem empty, but if they are in the list, then importIndex will bend backwards to check them with the imported data.
                    //By removing those elements, we avoid duplicates.
                    for (int x = importIndex; x < import.SaveData.Length; x++)
                    {
                        if (import.SaveData[x] == SaveData[localIndex])
                            import.SaveData[x] = StoreableElement.Empty;
                    }

                    //Add the Element
                    scratchData[scratchIndex] = SaveData[localIndex];
                    localIndex++;
                }
                else if (importIndex < SaveData.Length)//Copy Import to Scratch
                {
                    //Local Elements that have not been added may seem empty, but if they are in the list, then importIndex will bend backwards to check them with the imported data.
                    //By removing those elements, we avoid duplicates.
                    for (int x = localIndex; x < SaveData.Length; x++)
                    {
                        if (SaveData[x] == import.SaveData[importIndex])
                            SaveData[x] = StoreableElement.Empty;
                    }

                    //Add the Element
                    scratchData[scratchIndex] = import.SaveData[importIndex];
                    importIndex++;
                }

                //This should increment till it hits a non-empty element, or cap outside the loop.
                while (localIndex < SaveData.Length - 1 && SaveData[localIndex] == StoreableElement.Empty) localIndex++;
                while (importIndex < import.SaveData.Length && import.SaveData[importIndex] == StoreableElement.Empty) importIndex++;

                // Each step uses up one scratch position, so the merge always ends after MaxList
                // steps however many rows were non-empty.
                stepCounter--;
                scratchIndex++;
            }

            HasChanged = true;

            // Finishing swaps the two buffers instead of copying, clears the reserved last row,
            // culls and resizes, writes to storage, and sets the flag that asks the menu to
            // refresh its leaderboard.
            if (scratchIndex == scratchData.Length)//Finalize the import.
            {
                import = null;
                var temp = SaveData;
                SaveData = scratchData;
                SaveData[SaveData.Length - 1] = StoreableElement.Empty;
                scratchData = temp;

                BuildScoreList();
                TryWrite(device);
                GunsMenu.RefreshLeaderboard = true;
            }
        }

        /// <summary>
        /// Resets every row of all three arrays to Empty; the array sizes stay as they are.
        /// </summary>
        public void ClearList()
        {
            for (int x = 0; x < MaxList; x++)
            {
                SaveData[x] = StoreableElement.Empty;
                scratchData[x] = StoreableElement.Empty;
            }

            for (int l = 0; l < MaxLocal; l++)
            {
                LocalData[l] = StoreableElement.Empty;
            }
        }

        /// <summary>
        /// If a differently sized array was assigned, the old rows that fit are copied to the front
        /// of the Empty-filled scratch buffer, which becomes the table, and a new scratch buffer of
        /// MaxList rows takes its place.
        /// </summary>
        private void ResizeExistingData()
        {
            if (SaveData.Length != MaxList)//This will need to change if things have indeterminate Max Lengths.
            {
                int x;
                for (x = 0; x < MaxList; x++)
                {
                    scratchData[x] = StoreableElement.Empty;
                }

                for (x = 0; x < SaveData.Length && x < MaxList; x++)
                {
                    scratchData[x] = SaveData[x];
                }

                SaveData = scratchData;
                scratchData = new StoreableElement[MaxList];
            }
        }

        /// <summary>
        /// Run after every change: remove repeated names, then make sure the table has MaxList
        /// rows.
        /// </summary>
        private void BuildScoreList()
        {
            CullDuplicateEntries();
            ResizeExistingData();
        }

        /// <summary>
        /// Puts the row in the first Empty slot without ranking it. If there is no Empty slot, the
        /// row is not stored.
        /// </summary>
        public void AppendScore(StoreableElement data)
        {
            for (int x = 0; x < SaveData.Length; x++)
            {
                if (SaveData[x] == StoreableElement.Empty)
                {
                    SaveData[x] = data;
                    return;
                }
            }
        }

        /// <summary>
        /// For an unlisted handle, PlayerScore places its record in the reserved last row, and that
        /// last index is returned.
        /// </summary>
        public int PlayerIndex(string playerHandle)
        {
            for (int x = 0; x < SaveData.Length; x++)
            {
                if (SaveData[x] == playerHandle)
                {
                    return x;
                }
            }

            PlayerScore(playerHandle);

            return SaveData.Length - 1;
        }

        /// <summary>
        /// Returns a copy of the listed row. For an unlisted handle it builds a zero-score row,
        /// swaps in a matching LocalData record if one exists (the last match wins), and writes the
        /// result to the reserved last row.
        /// </summary>
        public StoreableElement PlayerScore(string playerHandle)
        {
            for (int x = 0; x < SaveData.Length; x++)
            {
                if (SaveData[x] == playerHandle)
                {
                    return SaveData[x];
                }
            }

            StoreableElement element = new StoreableElement(playerHandle);

            foreach (StoreableElement local in LocalData)
            {
                if (local == playerHandle)
                    element = local;
            }

            SaveData[SaveData.Length - 1] = element;
            return element;
        }

        public void SetScore(StoreableElement score)
        {
            // Guest scores are never ranked.
            if (score.name == "Guest")
                return;

            int player = -1;
            int empty = -1;
            int index;
            // The scan stops at the row with the same name. empty holds the first Empty row above
            // that row, or the first Empty row anywhere for a new name.
            for (index = 0; index < SaveData.Length; index++)
            {
                if (SaveData[index] == score)
                {
                    player = index;
                    break;
                }

                if ((empty < 0) && SaveData[index] == StoreableElement.Empty)
                    empty = index;
            }

            // Both sides end with the best of each score: the stored row is updated in place, so
            // it keeps its best values even if it does not move.
            if (player >= 0)
            {
                SaveData[player].CompareSetHighest(score);
                score.CompareSetHighest(SaveData[player]);
            }
            else
            {
                // A new name is treated as sitting in the last row, so the shift below pushes
                // everything from the slot down by one into that row.
                player = SaveData.Length - 1;
            }

            // Example: composites 900, 500, 300, then Empty at row 3, and a new name scoring 600.
            // The slot starts at 3, climbs past 300 and 500, and stops under 900 at row 1; rows 1
            // to 1999 shift down and the score lands at row 1. Equal scores are passed, and an
            // Empty at row 0 makes the climb start from the last row.
            int slot = (empty > 0) ? empty : SaveData.Length - 1;
            while (slot > 0 && score.Composite >= SaveData[slot - 1].Composite)
            {
                slot--;
            }

            if (slot != SaveData.Length && player > slot)
            {
                for (int backup = player; backup > slot; backup--)
                {
                    SaveData[backup] = SaveData[backup - 1];
                }
                SaveData[slot] = score;
            }
            
            // Culls repeated names, keeping the highest-placed row, and restores the table size.
            BuildScoreList();
        }

        /// <summary>
        /// Ranks the score, then raises every LocalData row with the same name in place. This local
        /// update still runs for Guest, which SetScore skips.
        /// </summary>
        public void SetPlayerScore(StoreableElement playerScore)
        {
            SetScore(playerScore);

            for (int x = 0; x < LocalData.Length; x++)
            {
                if (LocalData[x] == playerScore)
                    LocalData[x].CompareSetHighest(playerScore);
            }
        }
        #endregion

        #region IO
        /// <summary>
        /// Stored layout: season int, table row count, local row count, then each row as a string
        /// and three ints. Only rows that fit the arrays are filled.
        /// </summary>
        protected override void Read()
        {
            try
            {
                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(Data))
                {
                    int loadSeason = reader.ReadInt32();
                    // A file from another season is closed and deleted, and the in-memory table is
                    // left as it was.
                    if (loadSeason != CurrentSeason)
                    {
                        this.Close();
                        TryDelete();
                        return;
                    }

                    int loadSaveDataLength = reader.ReadInt32();
                    int loadLocalDataLength = reader.ReadInt32();

                    for (int x = 0; x < loadSaveDataLength; x++)
                    {
                        if (x < SaveData.Length)
                        {
                            SaveData[x].name = reader.ReadString();
                            SaveData[x].score1 = reader.ReadInt32();
                            SaveData[x].score2 = reader.ReadInt32();
                            SaveData[x].score3 = reader.ReadInt32();
                        }
                    }

                    //We will be overwriting the last element by design.  Let's just make sure it's empty.
                    SaveData[SaveData.Length - 1] = StoreableElement.Empty;

                    for (int x = 0; x < loadLocalDataLength; x++)
                    {
                        if (x < LocalData.Length)
                        {
                            LocalData[x].name = reader.ReadString();
                            LocalData[x].score1 = reader.ReadInt32();
                            LocalData[x].score2 = reader.ReadInt32();
                            LocalData[x].score3 = reader.ReadInt32();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any read failure, such as a truncated stream, closes and deletes the file.
                this.Close();
                TryDelete();
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the table is always culled
                // and sized after a load attempt.
                BuildScoreList();
            }
        }
        
        /// <summary>
        /// Writes the layout Read expects, always with the full array lengths, so Empty rows are
        /// saved too. Every name must be non-null, because BinaryWriter throws on a null string.
        /// </summary>
        protected override void Write()
        {
            try
            {
                using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(Data))
                {
                    writer.Write(CurrentSeason);

                    writer.Write(SaveData.Length);
                    writer.Write(LocalData.Length);

                    for (int x = 0; x < SaveData.Length; x++)
                    {
                        writer.Write(SaveData[x].name);
                        writer.Write(SaveData[x].score1);
                        writer.Write(SaveData[x].score2);
                        writer.Write(SaveData[x].score3);
                    }

                    for (int x = 0; x < LocalData.Length; x++)
                    {
                        writer.Write(LocalData[x].name);
                        writer.Write(LocalData[x].score1);
                        writer.Write(LocalData[x].score2);
                        writer.Write(LocalData[x].score3);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures go back to the caller.
                throw e;
            }
        }
        #endregion
    }
}
