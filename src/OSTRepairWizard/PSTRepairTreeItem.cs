/*
 * Represents one folder node by its descriptor Identifier and reads the node's children and
 * properties from the descriptor tables of a PSTRepairReader. PstObj keeps descriptor items
 * grouped in sorted dictionaries keyed by parent identifier. A node looks up its own group, skips
 * the entry whose key equals its own Identifier, treats children below 0x100000 as subfolders and
 * counts larger ones into MessageCount. Every lookup branches on the static
 * PSTRepairReader.PstType, with long keys for 64-bit files and int keys for 32-bit files.
 * Properties are read by finding the descriptor, resolving its offset item and listing its table
 * entries through PSTRepairAllTablesItemsList.
 */
namespace OSTRepairWizard
{
	/// <summary>/// Summary description for PSTRepairTreeItem./// </summary>
	public class PSTRepairTreeItem
	{
		/// <summary>
		/// Set only by the list constructor; every other constructor leaves it null.
		/// </summary>
		public System.Collections.Generic.List<long> LostEmailIdentifiers;
		/// <summary>
		/// GetChildrenFolders and GetEmailItems both add to this value and neither resets it.
		/// Calling either one again, or calling both, adds to the earlier total.
		/// </summary>
		public int MessageCount = 0;

		public long Identifier = 0;
		/// <summary>
		/// Filled only from a 64-bit descriptor's localDescriptorsOffsetIndex; it stays 0 for every
		/// other constructor.
		/// </summary>
		public long localDesIdentifier = 0;

		/// <summary>
		/// Leaves Identifier at 0, and GetChildrenFolders sets it after construction. No
		/// constructor keeps the reader argument.
		/// </summary>
		public PSTRepairTreeItem(ref PSTRepairReader readPSTObj)
		{
		}

		/// <summary>
		/// MessageCount starts at the number of identifiers given, and the list itself is stored by
		/// reference.
		/// </summary>
		public PSTRepairTreeItem(System.Collections.Generic.List<long> emailIdentifiers, ref PSTRepairReader pstObj)
		{
			MessageCount = emailIdentifiers.Count;
			LostEmailIdentifiers = emailIdentifiers;
		}

		public PSTRepairTreeItem(ref PSTRepairReader pstObj, long identifier)
		{
			Identifier = identifier;
		}

		public PSTRepairTreeItem(ref PSTRepairReader readPSTObj, _64Bit_DescriptorItem descItem)
		{
			Identifier = descItem.identifier;
			localDesIdentifier = descItem.localDescriptorsOffsetIndex;
		}

		public PSTRepairTreeItem(ref PSTRepairReader readPSTObj, _32Bit_DescriptorItem descItem)
		{
			Identifier = descItem.identifier;
		}

		public System.Collections.Generic.List<_32Bit_DescriptorItem> Get32BitChildItems(ref PSTRepairReader PstObj)
		{
			// Return list of 32-bit subfolder items
			return Get32BitSubFolderItems(ref PstObj);
		}

		/// <summary>
		/// Finds the group by Identifier cast to int. For example, a group for Identifier 0x122
		/// holding keys 0x122, 0x8022 and 0x200024 yields only the 0x8022 item: the node's own key
		/// is skipped, and 0x200024 is not below 0x100000. An Identifier without a group gives an
		/// empty list.
		/// </summary>
		public System.Collections.Generic.List<_32Bit_DescriptorItem> Get32BitSubFolderItems(ref PSTRepairReader PstObj)
		{
			// Return list of 32-bit subfolder items

			System.Collections.Generic.List<_32Bit_DescriptorItem> subFoldersList = new System.Collections.Generic.List<_32Bit_DescriptorItem>();
			System.Collections.Generic.SortedDictionary<int, _32Bit_DescriptorItem> _32BitRecordsList = new System.Collections.Generic.SortedDictionary<int, _32Bit_DescriptorItem>();
			if ((PstObj._32Bit_DescriptorItems.TryGetValue((int)Identifier, out _32BitRecordsList)) == false)
			{
				return subFoldersList;
			}

			System.Collections.Generic.List<int> identifiers = new System.Collections.Generic.List<int>(_32BitRecordsList.Keys);
			for (int i = 0; i < identifiers.Count; i++)
			{
				// The node's own key is skipped so that it is never returned as its own child.
				if ((Identifier) != identifiers[i])
				{
					_32Bit_DescriptorItem eachItem = new _32Bit_DescriptorItem();
					_32BitRecordsList.TryGetValue(identifiers[i], out eachItem);
					// The filter tests the stored item's identifier, not the dictionary key.
					if (eachItem.identifier < 0x100000)
					{
						subFoldersList.Add(eachItem);
					}
				}
			}

			return subFoldersList;
		}

		/// <summary>
		/// Gives the same result as Get32BitChildItems, because both forward to
		/// Get32BitSubFolderItems.
		/// </summary>
		public System.Collections.Generic.List<_32Bit_DescriptorItem> Get32BitSubFolders(ref PSTRepairReader PstObj)
		{
			return Get32BitSubFolderItems(ref PstObj);
		}

		public System.Collections.Generic.List<_64Bit_DescriptorItem> Get64BitChildItems(ref PSTRepairReader PstObj)
		{
			// Return list of 64-bit subfolder items
			return Get64BitSubFolderItems(ref PstObj);
		}

		/// <summary>
		/// Works like Get32BitSubFolderItems but uses long keys from the 64-bit table, so
		/// Identifier is used without a cast.
		/// </summary>
		public System.Collections.Generic.List<_64Bit_DescriptorItem> Get64BitSubFolderItems(ref PSTRepairReader PstObj)
		{
			// Return list subfolder items inside a folder

			System.Collections.Generic.List<_64Bit_DescriptorItem> subFoldersList = new System.Collections.Generic.List<_64Bit_DescriptorItem>();
			System.Collections.Generic.SortedDictionary<long, _64Bit_DescriptorItem> _64BitRecordsList = new System.Collections.Generic.SortedDictionary<long, _64Bit_DescriptorItem>();
			if ((PstObj._64Bit_DescriptorItems.TryGetValue(Identifier, out _64BitRecordsList)) == false)
			{
				return subFoldersList;
			}

			System.Collections.Generic.List<long> identifiers = new System.Collections.Generic.List<long>(_64BitRecordsList.Keys);
			for (int i = 0; i < identifiers.Count; i++)
			{
				if ((Identifier) != identifiers[i])
				{
					_64Bit_DescriptorItem eachItem = new _64Bit_DescriptorItem();
					_64BitRecordsList.TryGetValue(identifiers[i], out eachItem);
					if (eachItem.identifier < 0x100000)
					{
						subFoldersList.Add(eachItem);
					}
				}
			}

			return subFoldersList;
		}

		public System.Collections.Generic.List<_64Bit_DescriptorItem> Get64BitSubFolders(ref PSTRepairReader PstObj)
		{
			return Get64BitSubFolderItems(ref PstObj);
		}

		/// <summary>
		/// Returns a new tree item for each child below 0x100000. As a side effect, it adds one to
		/// MessageCount for every other child except one whose identifier is exactly 0x200000. For
		/// example, children 0x8022, 0x100044 and 0x200064 give one folder item and raise
		/// MessageCount by 2. The new items carry only their Identifier. An unknown PstType or a
		/// missing group gives an empty list.
		/// </summary>
		public System.Collections.Generic.List<PSTRepairTreeItem> GetChildrenFolders(ref PSTRepairReader PstObj)
		{
			// Gets the children folders

			int i = 0;
			PSTRepairTreeItem items = null;
			System.Collections.Generic.List<PSTRepairTreeItem> FolderItemsList = new System.Collections.Generic.List<PSTRepairTreeItem>();

			if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
			{
				// Get the child containers from 64-bit file
				System.Collections.Generic.List<_64Bit_DescriptorItem> childFoldersList = new System.Collections.Generic.List<_64Bit_DescriptorItem>();
				System.Collections.Generic.SortedDictionary<long, _64Bit_DescriptorItem> _64BitRecordsList = new System.Collections.Generic.SortedDictionary<long, _64Bit_DescriptorItem>();
				if ((PstObj._64Bit_DescriptorItems.TryGetValue(Identifier, out _64BitRecordsList)) == true)
				{
					System.Collections.Generic.List<long> identifiers = new System.Collections.Generic.List<long>(_64BitRecordsList.Keys);
					for (i = 0; i < identifiers.Count; i++)
					{
						if ((Identifier) != identifiers[i])
						{
							_64Bit_DescriptorItem eachItem = new _64Bit_DescriptorItem();
							_64BitRecordsList.TryGetValue(identifiers[i], out eachItem);
							if (eachItem.identifier < 0x100000)
							{
								childFoldersList.Add(eachItem);
							}
							else
							{
								// Together the two tests count every identifier from 0x100000
								// upward except exactly 0x200000.
								if ((eachItem.identifier) < 0x200000)
								{
									MessageCount += 1;
								}
								else if ((eachItem.identifier) > 0x200000)
								{
									MessageCount += 1;
								}
							}
						}
					}

					for (i = 0; i < childFoldersList.Count; i++)
					{
						items = new PSTRepairTreeItem(ref PstObj);
						items.Identifier = childFoldersList[i].identifier;
						FolderItemsList.Add(items);
					}
				}
			}
			else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
			{
				// Get the child containers from 32-bit file
				System.Collections.Generic.List<_32Bit_DescriptorItem> childFoldersList = new System.Collections.Generic.List<_32Bit_DescriptorItem>();
				System.Collections.Generic.SortedDictionary<int, _32Bit_DescriptorItem> _32BitRecordsList = new System.Collections.Generic.SortedDictionary<int, _32Bit_DescriptorItem>();
				// Same steps as the 64-bit branch, with int keys and Identifier cast to int.
				if ((PstObj._32Bit_DescriptorItems.TryGetValue((int)Identifier, out _32BitRecordsList)) == true)
				{
					System.Collections.Generic.List<int> identifiers = new System.Collections.Generic.List<int>(_32BitRecordsList.Keys);
					for (i = 0; i < identifiers.Count; i++)
					{
						if ((Identifier) != identifiers[i])
						{
							_32Bit_DescriptorItem eachItem = new _32Bit_DescriptorItem();
							_32BitRecordsList.TryGetValue(identifiers[i], out eachItem);
							if (eachItem.identifier < 0x100000)
							{
								childFoldersList.Add(eachItem);
							}
							else
							{
								if ((eachItem.identifier) < 0x200000)
								{
									MessageCount += 1;
								}
								else if ((eachItem.identifier) > 0x200000)
								{
									MessageCount += 1;
								}
							}
						}
					}

					for (i = 0; i < childFoldersList.Count; i++)
					{
						items = new PSTRepairTreeItem(ref PstObj);
						items.Identifier = childFoldersList[i].identifier;
						FolderItemsList.Add(items);
					}
				}
			}

			return FolderItemsList;
		}

		/// <summary>
		/// Adds to MessageCount instead of returning items; CountEmailItems decides which children
		/// count.
		/// </summary>
		public void GetEmailItems(ref PSTRepairReader PstObj)
		{
			// Get list of email items
			CountEmailItems(ref PstObj);
		}

		/// <summary>
		/// Returns the name stored under key 12289 in the property table. It returns "NONAME" when
		/// no table is found, when Identifier is negative, or when the name is null or empty. When
		/// Identifier is 0, it reads the table of the descriptor found for 290 instead of this
		/// node's own table.
		/// </summary>
		public string GetFolderItemName(ref PSTRepairReader PstObj)
		{
			// Return folder item name

			System.Collections.Generic.SortedDictionary<int, _BC_LeafTableEntries> listOfItems = null;
			if (Identifier == 0)
			{
				// Get the new allocation table(NAP) items
				listOfItems = GetFolderItems(ref PstObj);
			}
			else if (Identifier > 0)
			{
				// Get the BTH tree items
				listOfItems = GetFolderItems(ref PstObj, Identifier);
			}

			if (listOfItems == null)
			{
				return "NONAME";
			}
			else
			{
				_BC_LeafTableEntries value = new _BC_LeafTableEntries();
				int key = 12289;
				listOfItems.TryGetValue(key, out value);
				string itemName = PSTRepairTableItemName.GetTableItemName(value.tableData, value.itemDataType);
				if (string.IsNullOrEmpty(itemName))
				{
					itemName = "NONAME";
				}

				return itemName;
			}
		}

		/// <summary>
		/// Looks up the descriptor for 290, resolves its offset item and lists that item's table
		/// entries. An offset item whose identifier is not above 0 counts as not found and gives
		/// null, as does an unknown PstType.
		/// </summary>
		public System.Collections.Generic.SortedDictionary<int, _BC_LeafTableEntries> GetFolderItems(ref PSTRepairReader PstObj)
		{
			// Return the items of the folder - Node addition
			int propertyTagID = 290;

			if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
			{
				// Get list of properties from 64-bit PST
				_64Bit_DescriptorItem descItem = new _64Bit_DescriptorItem();
				PSTRepairStaticPST.SearchDescriptorObject(ref PstObj, (long)propertyTagID, out descItem);
				_64Bit_OffsetItem offsetItem = PstObj.Get64BitOffsetItem(descItem.offsetItemIdentifier);
				if (offsetItem.identifier > 0)
				{
					System.Collections.Generic.SortedDictionary<int, _BC_LeafTableEntries> tableList = new PSTRepairAllTablesItemsList(ref PstObj, offsetItem).Get_BC_ItemsList();
					return tableList;
				}
			}
			else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
			{
				// Get list of properties from 32-bit PST
				_32Bit_DescriptorItem descItem = new _32Bit_DescriptorItem();

				PSTRepairStaticPST.SearchDescriptorObject(ref PstObj, propertyTagID, out descItem);
				_32Bit_OffsetItem offsetItem = PstObj.Get32BitOffsetItem(descItem.offsetItemIdentifier);
				if (offsetItem.identifier > 0)
				{
					System.Collections.Generic.SortedDictionary<int, _BC_LeafTableEntries> tableList = new PSTRepairAllTablesItemsList(PstObj, offsetItem).Get_BC_ItemsList();
					return tableList;
				}
			}
			return null;
		}

		/// <summary>
		/// Follows the same chain as the overload above but starts from the given identifier, which
		/// is cast to int for 32-bit files.
		/// </summary>
		public System.Collections.Generic.SortedDictionary<int, _BC_LeafTableEntries> GetFolderItems(ref PSTRepairReader PstObj, long identifier)
		{
			// Get all properties of an item - the BTH tree

			if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
			{
				// Get list of properties from 64-bit PST
				_64Bit_DescriptorItem descItem = new _64Bit_DescriptorItem();
				PSTRepairStaticPST.SearchDescriptorObject(ref PstObj, identifier, out descItem);
				_64Bit_OffsetItem offsetItem = PstObj.Get64BitOffsetItem(descItem.offsetItemIdentifier);
				if (offsetItem.identifier > 0)
				{
					System.Collections.Generic.SortedDictionary<int, _BC_LeafTableEntries> tableList = new PSTRepairAllTablesItemsList(ref PstObj, offsetItem).Get_BC_ItemsList();
					return tableList;
				}
			}
			else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
			{
				// Get list of properties from 32-bit PST
				_32Bit_DescriptorItem descItem = new _32Bit_DescriptorItem();
				PSTRepairStaticPST.SearchDescriptorObject(ref PstObj, (int)identifier, out descItem);
				_32Bit_OffsetItem offsetItem = PstObj.Get32BitOffsetItem(descItem.offsetItemIdentifier);
				if (offsetItem.identifier > 0)
				{
					System.Collections.Generic.SortedDictionary<int, _BC_LeafTableEntries> tableList = new PSTRepairAllTablesItemsList(PstObj, offsetItem).Get_BC_ItemsList();
					return tableList;
				}
			}
			return null;
		}

		/// <summary>
		/// Delegates to PSTRepairMessageItems.NumberofMessages with Identifier cast to int. Both
		/// file types run the same code, and any other type gives 0. Nothing is stored in
		/// MessageCount.
		/// </summary>
		public int GetMessageCount(ref PSTRepairReader PstObj)
		{
			if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
			{
				PSTRepairMessageItems objMessageItems = new PSTRepairMessageItems(ref PstObj, this);
				return objMessageItems.NumberofMessages((int)Identifier);
			}
			else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
			{
				PSTRepairMessageItems objMessageItems = new PSTRepairMessageItems(ref PstObj, this);
				return objMessageItems.NumberofMessages((int)Identifier);
			}
			return 0;
		}

		/// <summary>
		/// Overwrites this item's Identifier with the descriptor found for 290 and returns the same
		/// instance, so the caller's item changes in place. An unknown PstType leaves Identifier as
		/// it was.
		/// </summary>
		public PSTRepairTreeItem GetRootFolderItem(ref PSTRepairReader PstObj)
		{
			int msgStoreIdentifier = 290;

			if (PSTRepairReader.PstType == PSTRepairType.SixtyFour)
			{
				//64-bit PST
				_64Bit_DescriptorItem descItem = new _64Bit_DescriptorItem();
				PSTRepairStaticPST.SearchDescriptorObject(ref PstObj, (long)msgStoreIdentifier, out descItem);
				Identifier = descItem.identifier;
			}
			else if (PSTRepairReader.PstType == PSTRepairType.ThirtyTwo)
			{
				//32-bit PST
				_32Bit_DescriptorItem descItem = new _32Bit_DescriptorItem();
				PSTRepairStaticPST.SearchDescriptorObject(ref PstObj, msgStoreIdentifier, out descItem);
				Identifier = descItem.identifier;
			}

			return this;
		}
		/// <summary>
		/// Counts only children whose identifier is above 0x200000. Children from 0x100000 up to
		/// 0x200000, which GetChildrenFolders counts, are not counted here. For example, children
		/// 0x8022, 0x100044 and 0x200064 add only 1.
		/// </summary>
		private void CountEmailItems(ref PSTRepairReader PstObj)
		{
			int i = 0;
			if ((PSTRepairReader.PstType == PSTRepairType.SixtyFour))
			{
				//Get Email list from 64-bit file
				System.Collections.Generic.SortedDictionary<long, _64Bit_DescriptorItem> _64BitRecordsList = new System.Collections.Generic.SortedDictionary<long, _64Bit_DescriptorItem>();
				if ((PstObj._64Bit_DescriptorItems.TryGetValue(Identifier, out _64BitRecordsList)) == true)
				{
					if (_64BitRecordsList != null)
					{
						System.Collections.Generic.List<long> identifiers = new System.Collections.Generic.List<long>(_64BitRecordsList.Keys);
						for (i = 0; i < identifiers.Count; i++)
						{
							if ((Identifier) != identifiers[i])
							{
								_64Bit_DescriptorItem eachItem = new _64Bit_DescriptorItem();
								_64BitRecordsList.TryGetValue(identifiers[i], out eachItem);
								if (eachItem.identifier >= 0x200000)
								{
									if ((eachItem.identifier) > 0x200000)
									{
										MessageCount += 1;
									}
								}
							}
						}
					}
				}
			}
			else if ((PSTRepairReader.PstType == PSTRepairType.ThirtyTwo))
			{
				//32-bit PST
				System.Collections.Generic.SortedDictionary<int, _32Bit_DescriptorItem> _32BitRecordsList = new System.Collections.Generic.SortedDictionary<int, _32Bit_DescriptorItem>();
				if ((PstObj._32Bit_DescriptorItems.TryGetValue((int)(Identifier), out _32BitRecordsList)) == true)
				{
					if (_32BitRecordsList != null)
					{
						System.Collections.Generic.List<int> identifiers = new System.Collections.Generic.List<int>(_32BitRecordsList.Keys);
						for (i = 0; i < identifiers.Count; i++)
						{
							if ((Identifier) != identifiers[i])
							{
								_32Bit_DescriptorItem eachItem = new _32Bit_DescriptorItem();
								_32BitRecordsList.TryGetValue(identifiers[i], out eachItem);
								if (eachItem.identifier >= 0x200000)
								{
									if ((eachItem.identifier) > 0x200000)
									{
										MessageCount += 1;
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
