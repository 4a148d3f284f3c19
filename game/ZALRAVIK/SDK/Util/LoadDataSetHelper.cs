/*
 * Builds a map from data-set name to the recognisable targets it holds, read from XML descriptions
 * on disk. LoadData clears the map and adds a default entry keyed by DefaultInfo. It then lists
 * the XML files in the data-set folder that have a same-named sibling folder, parses each one's
 * KeyItem entries, and adds the sets that have at least one target. The single instance is created
 * lazily by GetInstance without locking. The static defaults are also read by TargetInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using UnityEngine;

namespace ZALRAVIK.SDK.Util
{
	public sealed class LoadDataSetHelper
	{
		public static string DefaultInfo;

		public static float DefaultDisplayRatio;

		public static float DefaultLength;

		private static LoadDataSetHelper m_instance;

		private Dictionary<string, List<TargetInfo>> m_dataSet;

		private string m_dataSetPath;

		public Dictionary<string, List<TargetInfo>> DataSet
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return m_dataSet;
			}
		}

		/// <summary>
		/// The data sets are the folders under StreamingAssets/ZalraVik, read from the cache where
		/// ZalraVikTarget unpacks them when StreamingAssets is an address rather than a folder.
		/// </summary>
		private LoadDataSetHelper()
		{
			m_dataSet = new Dictionary<string, List<TargetInfo>>();
			string root = Application.streamingAssetsPath.Contains("://") ? Application.temporaryCachePath : Application.streamingAssetsPath;
			m_dataSetPath = Path.Combine(root, "ZalraVik");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static LoadDataSetHelper GetInstance()
		{
			if (m_instance == null)
			{
				m_instance = new LoadDataSetHelper();
			}
			return m_instance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadData()
		{
			// Clearing first lets LoadData run again, since Dictionary.Add throws when a key such
			// as DefaultInfo is already present.
			m_dataSet.Clear();
			List<TargetInfo> defaultTargets = new List<TargetInfo>();
			defaultTargets.Add(new TargetInfo(DefaultInfo));
			// The default set holds one placeholder target, so the map is never empty, even when
			// no XML is found.
			m_dataSet.Add(DefaultInfo, defaultTargets);
			List<string> xmlFiles = GetXmlList(m_dataSetPath);
			foreach (string xmlFile in xmlFiles)
			{
				List<TargetInfo> targets = ParseXml(xmlFile);
				// Null means the XML failed to load, and empty means it had no usable KeyItem;
				// either way the set is left out of the map.
				if (targets == null || targets.Count <= 0)
				{
					continue;
				}
				// The key is the XML file name without its extension, so "Books.xml" becomes
				// "Books".
				m_dataSet.Add(Path.GetFileNameWithoutExtension(xmlFile), targets);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<string> GetXmlList(string path)
		{
			List<string> list = new List<string>();
			string[] xmlFiles = null;
			try
			{
				// Only DirectoryNotFoundException is caught below; other IO errors reach the
				// caller of LoadData.
				xmlFiles = Directory.GetFiles(path, "*.xml");
				foreach (string xmlFile in xmlFiles)
				{
					// A three-letter search pattern can also match longer extensions such as
					// ".xmlx", so the exact, case-sensitive suffix is checked again.
					if (!xmlFile.EndsWith(".xml"))
					{
						continue;
					}
					string directoryName = Path.GetDirectoryName(xmlFile);
					string dataFolder = Path.Combine(directoryName, Path.GetFileNameWithoutExtension(xmlFile));
					// An XML file counts only when a folder with its base name sits beside it, so
					// "ZalraVik/Books.xml" needs "ZalraVik/Books/".
					if (Directory.Exists(dataFolder))
					{
						list.Add(xmlFile);
					}
				}
			}
			catch (DirectoryNotFoundException)
			{
				// A missing folder gives an empty list, so LoadData ends up holding only the
				// default entry.
				Debug.Log("no Path :" + path);
			}
			return list;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<TargetInfo> ParseXml(string filePath)
		{
			List<TargetInfo> list = new List<TargetInfo>();
			XmlDocument xmlDocument = new XmlDocument();
			// With no resolver, external DTDs and entities in the file are not fetched.
			xmlDocument.XmlResolver = null;
			try
			{
				xmlDocument.Load(filePath);
			}
			catch (XmlException)
			{
				// Only XmlException is caught; null tells LoadData to skip this file.
				return null;
			}
			XmlNode xmlNode = xmlDocument.SelectSingleNode("//KeyItemList");
			if (xmlNode == null)
			{
				return list;
			}
			XmlNodeList childNodes = xmlNode.ChildNodes;
			string directoryName = Path.GetDirectoryName(filePath);
			string dataFolder = Path.Combine(directoryName, Path.GetFileNameWithoutExtension(filePath));
			foreach (XmlNode item in childNodes)
			{
				if (!item.Name.Equals("KeyItem"))
				{
					continue;
				}
				// Each KeyItem must have a matching "<name>.db" in the data folder, such as
				// "Books/cover.db". A missing attribute, or a width or height that is not an
				// integer, throws here and is not caught.
				string path = Path.Combine(dataFolder, item.Attributes["name"].Value);
				path += ".db";
				if (File.Exists(path))
				{
					// TargetInfo scales the integer width and height by DefaultDisplayRatio.
					TargetInfo targetInfo = new TargetInfo(item.Attributes["name"].Value, int.Parse(item.Attributes["width"].Value), int.Parse(item.Attributes["height"].Value), item.Attributes["extName"].Value);
					list.Add(targetInfo);
				}
			}
			return list;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static LoadDataSetHelper()
		{
			DefaultInfo = "----";
			DefaultDisplayRatio = 0.01f;
			DefaultLength = 6f;
		}
	}
}
