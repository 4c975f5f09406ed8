/*
 * Reads a Halo 2 map file's header, index and tag table into one struct and then serves that data
 * to Windows Forms controls. LoadH2Map must run first: it sets the offsets, the tag array,
 * mapMagic and the paths that every other method reads. Tag arrays are used from index 1, with
 * slot 0 left at default values. ScanDependancysLoneIDsAndReflexives fills three result arrays and
 * counts for one tag, which LoadDepLoneIDAndReflexIntoListView then lists. FindStringIdName opens
 * the file again on each call to look up a string by its string ID.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace LoadHalo2MapC
{
    class H2Map
    {
        public H2Map()
        {
        }

        /// <summary>
        /// One tag-table entry. After loading, MetaOffset is a file offset because mapMagic has
        /// been subtracted from the stored value.
        /// </summary>
        public struct H2Tag {
            public long TagID;
            public string TagClass;
            public long MetaOffset;
            public long MetaSize;
            public string TagPath;
        }

        /// <summary>
        /// A class-and-ID pair found inside a tag's meta that matches a loaded tag. OffsetFound is
        /// the file position of the pair's first byte.
        /// </summary>
        public struct H2Dependancy {
            public long OffsetFound;
            public long TagID;
            public string TagClass;
            public string TagPath;
        }

        /// <summary>
        /// A 4-byte value inside a tag's meta that equals some tag's ID while the 4 bytes before it
        /// do not equal that tag's class.
        /// </summary>
        public struct H2LoneID {
            public long OffsetFound;
            public long TagID;
            public string TagClass;
            public string TagPath;
        }

        /// <summary>
        /// A candidate reflexive. Location is the file position of its count, and Translation is
        /// the pointer after mapMagic is subtracted.
        /// </summary>
        public struct H2Reflexive {
            public long Location;
            public int ChunkCount;
            public long Translation;
        }

        /// <summary>
        /// Holds all loaded state. Because this is a struct, a copy gets its own scalars and counts
        /// but shares the same array objects.
        /// </summary>
        public struct Halo2Map
        {
            public string MapLocation;
            public bool MapLoaded;
            /// <summary>
            /// Sized objectCount + 1 and filled from index 1 to objectCount.
            /// </summary>
            public H2Tag[] H2Tag;
            public Int64 mapMagic;
            public Int64 mapSecondaryMagic;
            public string mapName;
            public Int64 indexOffset;
            public Int64 indexSize;
            public Int64 metaSize;
            public Int64 fileTableOffset;
            public Int64 stringidindexoffset;
            public Int64 stringidtableoffset;
            public Int64 primaryMagicConstantMagic;
            public Int64 objectIndexOffset;
            public Int64 objectCount;

            public H2Dependancy[] H2Dependancy;
            /// <summary>
            /// The count is the index of the last filled entry, because entries are stored from 1.
            /// </summary>
            public int H2DependancyCount;

            public H2LoneID[] H2LoneID;
            public int H2LoneIDCount;

            public H2Reflexive[] H2Reflexive;
            public int H2ReflexiveCount;

            /// <summary>
            /// MapLocation must be set first. The file is opened read-only with FileShare.Read, so
            /// other readers are not locked out.
            /// </summary>
            public void LoadH2Map() {
                BinaryReader BinReader = new BinaryReader(new FileStream(MapLocation, FileMode.Open, FileAccess.Read, FileShare.Read));

                try {
                    // Reads three consecutive 32-bit header values from 0x10: index offset, index
                    // size and meta size.
                    BinReader.BaseStream.Position = 0x00000010;
                    indexOffset = BinReader.ReadInt32();
                    indexSize = BinReader.ReadInt32();
                    metaSize = BinReader.ReadInt32();

                    BinReader.BaseStream.Position = 0x0000016C;
                    stringidindexoffset = BinReader.ReadInt32();
                    stringidtableoffset = BinReader.ReadInt32();

                    BinReader.BaseStream.Position = 0x000002C4;
                    fileTableOffset = BinReader.ReadInt32();

                    // Reads characters with the reader's default UTF-8 decoding until a zero
                    // character. mapName is appended to its current value, which starts out null.
                    BinReader.BaseStream.Position = 0x00000198;          //Get map string
                    char chr;
                    while ((chr = BinReader.ReadChar()) != 0x00000000) {
                        mapName = mapName + chr;
                    }

                    // Index header layout: the magic constant at +0, the object index pointer at
                    // +8 and the object count at +24.
                    BinReader.BaseStream.Position = indexOffset;          //Get offsets
                    primaryMagicConstantMagic = BinReader.ReadInt32();
                    BinReader.BaseStream.Position += 4;
                    objectIndexOffset = BinReader.ReadInt32();
                    BinReader.BaseStream.Position += 12;
                    objectCount = BinReader.ReadInt32();

                    // The stored object index pointer is relative to the magic constant. For
                    // example, with indexOffset 0x1000, primaryMagicConstantMagic 0x100 and
                    // objectIndexOffset 0x120, the table starts at 0x1000 + 32 + 0x20 = 0x1040.
                    Int64 currentOffset = indexOffset + 32 + (objectIndexOffset - primaryMagicConstantMagic);
                    H2Tag = new H2Tag[objectCount + 1];
                    BinReader.BaseStream.Position = currentOffset;
                    for (int i = 1; i <= objectCount; i++) {
                        // Each entry is 16 bytes: four class characters, stored reversed, then ID,
                        // raw meta offset and meta size.
                        H2Tag[i].TagClass = strReverse(new string(BinReader.ReadChars(4)));
                        H2Tag[i].TagID = BinReader.ReadInt32();
                        H2Tag[i].MetaOffset = BinReader.ReadInt32();
                        H2Tag[i].MetaSize = BinReader.ReadInt32();
                    }

                    // Assumes the first tag's meta starts right after the index. For example, with
                    // indexOffset 0x1000, indexSize 0x500 and a first raw offset of 0x9000, magic
                    // is 0x7B00, so a raw offset of 0x9200 becomes file offset 0x1700.
                    mapMagic = H2Tag[1].MetaOffset - (indexOffset + indexSize);
                    mapSecondaryMagic = (primaryMagicConstantMagic - indexOffset) - 32;

                    // This second pass is needed because mapMagic is only known once the first
                    // entry has been read.
                    for (int i = 1; i <= objectCount; i++) {
                        H2Tag[i].MetaOffset = H2Tag[i].MetaOffset - mapMagic;
                    }

                    // Paths are stored back to back as zero-terminated strings in the same order
                    // as the tag table.
                    BinReader.BaseStream.Position = fileTableOffset;
                    for (int i = 1; i <= objectCount; i++) {
                        while ((chr = BinReader.ReadChar()) != 0x00000000) {
                            H2Tag[i].TagPath = H2Tag[i].TagPath + chr;
                        }
                    }
                } finally {
                    // The reader is closed even when a read throws. In that case MapLoaded stays
                    // unchanged.
                    BinReader.Close();
                }
                MapLoaded = true;
            }

            /// <summary>
            /// Builds the result one character at a time from the end, so "abcd" gives "dcba". An
            /// empty string returns "".
            /// </summary>
            public string strReverse(string text) {
                string newString = "";
                for (int i = 1; i <= text.Length; i++) {
                    newString = newString + text.Substring(text.Length - i, 1);
                }
                return newString;
            }

            /// <summary>
            /// Adds a root node with one child per distinct class. A ListBox that is never shown
            /// serves as the set of classes already seen.
            /// </summary>
            public void LoadIntoTreeView(TreeView TreeView1, ProgressBar ProgressBar1)
            {
                TreeView1.Nodes.Add("Map(" + mapName + ")");
                TreeView1.Sorted = true;
                // The maximum is objectCount + 1 so that Value never goes past it after
                // objectCount increments.
                ProgressBar1.Maximum = (int)objectCount + 1;
                ProgressBar1.Minimum = 0;
                ProgressBar1.Value = 0;
                ListBox ListBox1 = new ListBox();
                for (int i = 1; i <= objectCount; i++) {
                    if (!(ListBox1.Items.Contains(H2Tag[i].TagClass))) {
                        ListBox1.Items.Add(H2Tag[i].TagClass);
                        // BuildClassNode scans every tag again for each new class, so the cost
                        // grows with the number of classes times the number of tags.
                        TreeView1.Nodes[0].Nodes.Add(BuildClassNode(H2Tag[i].TagClass));
                        // Keeps the form responsive between class nodes.
                        Application.DoEvents();
                    }
                    ProgressBar1.Value += 1;
                }
                ListBox1.Dispose();
                TreeView1.Nodes[0].Expand();
                ProgressBar1.Value = 0;

            }

            /// <summary>
            /// Returns a node labelled "[class]" whose children are the paths of all tags of that
            /// class, in table order.
            /// </summary>
            private TreeNode BuildClassNode(string TagClass)
            {
                TreeNode treenode = new TreeNode();
                treenode.Text = "[" + TagClass + "]";
                for (int i = 1; i <= objectCount; i++) {
                    if (H2Tag[i].TagClass == TagClass) {
                        treenode.Nodes.Add(H2Tag[i].TagPath);
                    }
                }

                return treenode;
            }

            /// <summary>
            /// An empty TagClass lists every path. The list is not cleared first, so the new items
            /// are appended.
            /// </summary>
            public void LoadIntoListBox(ListBox Listbox1, ProgressBar ProgressBar1, string TagClass)
            {
                ProgressBar1.Maximum = (int)objectCount + 1;
                ProgressBar1.Minimum = 0;
                ProgressBar1.Value = 0;

                if (TagClass != "") {
                    for (int i = 1; i <= objectCount; i++) {
                        if (H2Tag[i].TagClass == TagClass) {
                            Listbox1.Items.Add(H2Tag[i].TagPath);
                        }
                        ProgressBar1.Value += 1;
                    }
                } else {
                    for (int i = 1; i <= objectCount; i++) {
                        Listbox1.Items.Add(H2Tag[i].TagPath);
                        ProgressBar1.Value += 1;
                    }
                }
                ProgressBar1.Value = 0;
            }

            /// <summary>
            /// id is used as a byte offset into the string ID index. There, a 16-bit offset and a
            /// 16-bit set number select where the string starts.
            /// </summary>
            public string FindStringIdName(int id)
            {
                BinaryReader sReader = new BinaryReader(new FileStream(MapLocation, FileMode.Open, FileAccess.Read, FileShare.Read));
                string StringIdName = "nulled";
                try {
                    sReader.BaseStream.Position = stringidindexoffset + id;
                    uint set1 = sReader.ReadUInt16();
                    Int16 set2 = sReader.ReadInt16();
                    // For set1 = 0x10 and set2 = 1, reading starts at stringidtableoffset + 0x10 +
                    // 65535 + 2 = stringidtableoffset + 0x10011. The two branches together cover
                    // every set2 value.
                    if (set2 > 0) {
                        sReader.BaseStream.Position = stringidtableoffset + set1 + (65535 * set2) + 2;
                        ASCIIEncoding encoding = new ASCIIEncoding();
                        // Always decodes exactly 24 bytes, so the result can include whatever
                        // follows the string's terminator.
                        Byte[] buffer = sReader.ReadBytes(24);
                        StringIdName = encoding.GetString(buffer);
                    } else if (set2 < 1) {
                        sReader.BaseStream.Position = stringidtableoffset + set1;
                        ASCIIEncoding encoding = new ASCIIEncoding();
                        Byte[] buffer = sReader.ReadBytes(24);
                        StringIdName = encoding.GetString(buffer);
                    }
                } finally {
                    sReader.Close();
                }
                return StringIdName;
            }

            /// <summary>
            /// Linear search that returns the first matching index, or 0 (the unused slot) if no
            /// path matches.
            /// </summary>
            public int FindTagIndexByPath(string TagPath)
            {
                int ReturnedTagIndex = 0;
                for (int i = 1; i <= objectCount; i++)
                {
                    if (H2Tag[i].TagPath == TagPath)
                    {
                        ReturnedTagIndex = i;
                        break;
                    }
                }
                return ReturnedTagIndex;
            }

            /// <summary>
            /// TagIndex must be a loaded tag's index. Each call replaces the three result arrays,
            /// with 1,000,000 slots each.
            /// </summary>
            public void ScanDependancysLoneIDsAndReflexives(int TagIndex) {
                Int64 CurrentOffset = H2Tag[TagIndex].MetaOffset;
                Int64 CurrentSize = H2Tag[TagIndex].MetaSize;
                H2Dependancy = new H2Dependancy[1000000];
                H2LoneID = new H2LoneID[1000000];
                H2Reflexive = new H2Reflexive[1000000];

                // Counts start at 1 so entries fill from index 1. The decrement at the end turns
                // them into the number found.
                H2DependancyCount = 1;
                H2LoneIDCount = 1;
                H2ReflexiveCount = 1;

                BinaryReader depReader = new BinaryReader(new FileStream(MapLocation, FileMode.Open, FileAccess.Read, FileShare.Read));
                try {
                    depReader.BaseStream.Position = CurrentOffset;
                    // Moves forward 4 bytes at a time but reads 8 bytes each step, so consecutive
                    // class/ID windows overlap.
                    for (int pos = 0; pos <= CurrentSize - 4; pos = pos + 0x00000004) {
                        depReader.BaseStream.Position = CurrentOffset + pos;
                        string TagClass = new string(depReader.ReadChars(4));
                        TagClass = strReverse(TagClass);
                        Int32 TagID = depReader.ReadInt32();

                        // Checks tags in table order and stops at the first match, so one window
                        // adds at most one entry. Slot 0 has a null class and path, so none of the
                        // branches can match it.
                        for (int i = 0; i <= objectCount; i++) {
                            if (TagID == H2Tag[i].TagID && TagClass == H2Tag[i].TagClass) {
                                // Subtracting 8 points back to the first class character of the
                                // pair just read.
                                H2Dependancy[H2DependancyCount].OffsetFound = depReader.BaseStream.Position - 8;
                                H2Dependancy[H2DependancyCount].TagClass = TagClass;
                                H2Dependancy[H2DependancyCount].TagID = TagID;
                                H2Dependancy[H2DependancyCount].TagPath = H2Tag[i].TagPath;
                                H2DependancyCount++;
                                break;
                            } else if (TagID == -1 && TagClass == H2Tag[i].TagClass) {
                                H2Dependancy[H2DependancyCount].OffsetFound = depReader.BaseStream.Position - 8;
                                H2Dependancy[H2DependancyCount].TagClass = TagClass;
                                H2Dependancy[H2DependancyCount].TagID = -1;
                                H2Dependancy[H2DependancyCount].TagPath = "Null";
                                H2DependancyCount++;
                                break;
                            } else if (TagID == H2Tag[i].TagID && TagClass != H2Tag[i].TagClass && H2Tag[i].TagPath != null) {
                                H2LoneID[H2LoneIDCount].OffsetFound = depReader.BaseStream.Position - 8;
                                H2LoneID[H2LoneIDCount].TagID = TagID;
                                // Stores the class of the matching tag, not the four bytes that
                                // were read.
                                H2LoneID[H2LoneIDCount].TagClass = H2Tag[i].TagClass;
                                H2LoneID[H2LoneIDCount].TagPath = H2Tag[i].TagPath;
                                H2LoneIDCount++;
                                break;
                            }


                        }
                    }

                    //Scans the meta for reflexives
                    depReader.BaseStream.Position = CurrentOffset;
                    // Treats any 32-bit value that, once mapMagic is subtracted, falls inside this
                    // tag's meta range (both ends included) as a reflexive pointer.
                    for (int pos = 0; pos <= CurrentSize - 4; pos = pos + 0x00000004) {
                        depReader.BaseStream.Position = CurrentOffset + pos;
                        Int64 Translation = depReader.ReadInt32() - mapMagic;
                        if (Translation >= CurrentOffset && Translation <= CurrentOffset + CurrentSize) {
                            // The count is the 4 bytes just before the pointer. For a match at pos
                            // 0, that is the 4 bytes before the meta starts.
                            depReader.BaseStream.Position = (CurrentOffset + pos) - 4;
                            Int32 ChunkCount = depReader.ReadInt32();
                            H2Reflexive[H2ReflexiveCount].Location = (CurrentOffset + pos) - 4;
                            H2Reflexive[H2ReflexiveCount].ChunkCount = ChunkCount;
                            H2Reflexive[H2ReflexiveCount].Translation = Translation;
                            H2ReflexiveCount++;
                        }
                    }

                    // Brings each count down from the next free index to the number of entries
                    // stored.
                    H2DependancyCount--;
                    H2LoneIDCount--;
                    H2ReflexiveCount--;
                } finally {
                    depReader.Close();
                }
            }

            /// <summary>
            /// ListType 1 lists dependencies, 2 lone IDs and 3 reflexives. Any other value leaves
            /// the list cleared and empty.
            /// </summary>
            public void LoadDepLoneIDAndReflexIntoListView(ListView ListView1, ProgressBar ProgressBar1, int ListType)
            {
                ListView1.Clear();
                ProgressBar1.Minimum = 0;
                ProgressBar1.Value = 0;

                if (ListType == 1) {
                    ProgressBar1.Maximum = H2DependancyCount + 1;
                    for (int i = 1; i <= H2DependancyCount; i++) {
                        System.Windows.Forms.ListViewItem item = new ListViewItem();
                        item.Text = H2Dependancy[i].TagClass + "  -  " + H2Dependancy[i].TagPath;
                        // The item's Tag holds the 1-based index into the matching result array,
                        // so a selection can be mapped back to its entry.
                        item.Tag = i;
                        ListView1.Items.Add(item);
                        ProgressBar1.Value += 1;
                    }
                }
                if (ListType == 2) {
                    ProgressBar1.Maximum = H2LoneIDCount + 1;
                    for (int i = 1; i <= H2LoneIDCount; i++) {
                        System.Windows.Forms.ListViewItem item = new ListViewItem();
                        item.Text = H2LoneID[i].TagClass + "  -  " + H2LoneID[i].TagPath;
                        item.Tag = i;
                        ListView1.Items.Add(item);
                        ProgressBar1.Value += 1;
                    }
                }
                if (ListType == 3) {
                    ProgressBar1.Maximum = H2ReflexiveCount + 1;
                    for (int i = 1; i <= H2ReflexiveCount; i++) {
                        System.Windows.Forms.ListViewItem item = new ListViewItem();
                        // Location and Translation are shown as hexadecimal file offsets, and the
                        // count is shown in decimal.
                        item.Text = "Location: 0x" + H2Reflexive[i].Location.ToString("X") + " Count: " + H2Reflexive[i].ChunkCount + " Translation: 0x" + H2Reflexive[i].Translation.ToString("X");
                        item.Tag = i;
                        ListView1.Items.Add(item);
                        ProgressBar1.Value += 1;
                    }
                }

                ProgressBar1.Value = 0;
            }
        }
    }
}
