/*
 * Holds named validators and segment definitions loaded from XML resources, and works out which
 * segment names currently apply to the player. Validators are registered by name, either from XML
 * through LoadXmlValidatorsEval or directly through AddValidator. Segments are lists of
 * validator-name/parameter pairs read by LoadXmlSegments and then reordered by SortSegments.
 * GetTags walks the sorted segments, asks each named validator whether its cached value satisfies
 * the paired parameter, and collects the names of segments whose pairs all pass. The static HasTag
 * helpers run that evaluation on the singleton and search the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class PlayerSegmentSystem : SingletonClass<PlayerSegmentSystem>
	{
		/// <summary>
		/// Validator name that marks a segment as depending on other segments; SegmentData flags
		/// such segments and SortSegments moves them to the end.
		/// </summary>
		public static string INHERIT_KEY = "segment";
		
		/// <summary>
		/// Keyed by validator name; a later registration with the same name replaces the earlier
		/// one, and validators with a null name are never stored.
		/// </summary>
		protected readonly Dictionary<string, PlayerSegmentSystemValidator> m_dValidators = new Dictionary<string, PlayerSegmentSystemValidator>();
		
		protected SegmentData[] m_vSegments;
		/// <summary>
		/// Fallback cache cooldown in DateTime ticks for validators without their own, read through
		/// GetDefaultCooldown; it stays 0 unless the validator XML sets it, and Clear does not
		/// reset it.
		/// </summary>
		protected long m_iDefaultValidatorCooldown;
		
		/// <summary>
		/// List being filled by the current GetTags pass; a reentrant GetTags call returns a copy
		/// of it as it stands.
		/// </summary>
		protected List<string> m_lTagResult;
		/// <summary>
		/// Nonzero while GetTags is running, used to detect reentrant calls.
		/// </summary>
		protected int m_iGetTagCount;
		
		public void Clear()
		{
			m_dValidators.Clear();
			m_vSegments = null;
			m_lTagResult = null;
			m_iGetTagCount = 0;
		}
		
		public void AddValidator(PlayerSegmentSystemValidator pValidator)
		{
			if(pValidator != null)
			{
				string sName = pValidator.m_sName;
				if(sName != null)
				{
					m_dValidators[sName] = pValidator;
				}
			}
		}
		
		public SegmentData[] GetSegments()
		{
			return m_vSegments;
		}
		
		public Dictionary<string, PlayerSegmentSystemValidator> GetValidators()
		{
			return m_dValidators;
		}

		#region [Loading Data From XML]
		/// <summary>
		/// Loads validators before segments from Resources under GameSettings; a missing asset is
		/// skipped without error, so validators and the segment array keep whatever an earlier load
		/// left in place.
		/// </summary>
		public void LoadDefaultXml()
		{
			string sResourcePath = "GameSettings/";
			
			//Load Validator Data
			{
				string sXmlFileName = "SegmentValidators";
				string sPath = sResourcePath + sXmlFileName;
				TextAsset fTextAsset = Resources.Load<TextAsset>(sPath);
				if(fTextAsset != null)
				{
					string sXmlSource = fTextAsset.text;
					
					LoadXmlValidatorsEval(sXmlSource);
				}
			}
			
			//Load Segment Data
			{
				string sXmlFileName = "Segment";
				string sPath = sResourcePath + sXmlFileName;
				TextAsset fTextAsset = Resources.Load<TextAsset>(sPath);
				if(fTextAsset != null)
				{
					string sXmlSource = fTextAsset.text;

					LoadXmlSegments(sXmlSource);
				}
			}
		}

		/// <summary>
		/// Replaces the segment list from XML with a SegmentConfigs root; each segment element with
		/// a name attribute becomes a SegmentData. Every other attribute and every descendant
		/// element at any depth, with its trimmed text, becomes one validator-name/parameter pair,
		/// attributes first. For example, &lt;segment name="A"
		/// level="10-20"&gt;&lt;country&gt;US,CA&lt;/country&gt;&lt;/segment&gt; yields level→10-20
		/// and country→US,CA. Segments with no pairs are dropped.
		/// </summary>
		public void LoadXmlSegments(string sXmlSource)
		{
			List<SegmentData> lResult = new List<SegmentData>();

			// Cleared first so that if parsing throws, GetTags sees no segments instead of a stale
			// list.
			m_vSegments = null;
			
			if(string.IsNullOrEmpty(sXmlSource) == false)
			{
				XDocument fDocument = XDocument.Parse(sXmlSource);
				
				XElement fConfigsElement = fDocument.Element("SegmentConfigs");
				// Descendants also finds segment elements nested inside other segments; each
				// nested one also shows up in its parent as a pair named segment, which flags the
				// parent as inheriting.
				IEnumerable<XElement> fSegmentCollections = fConfigsElement.Descendants("segment");
				foreach(XElement fSegmentElement in fSegmentCollections)
				{
					XAttribute fNameAttribute = fSegmentElement.Attribute("name");
					if(fNameAttribute != null)
					{
						string sName = fNameAttribute.Value;
						List<string> lValidatorName = new List<string>();
						List<string> lValidatorParamater = new List<string>();

						//Parsing attribute
						IEnumerable<XAttribute> fAttributes = fSegmentElement.Attributes();
						foreach(XAttribute fAttribute in fAttributes)
						{
							string sAttributeName = fAttribute.Name.ToString();
							if(sAttributeName == "name")
							{
								continue;
							}
							lValidatorName.Add(sAttributeName);
							lValidatorParamater.Add(fAttribute.Value);
						}
						//Parsing elements
						IEnumerable<XElement> fDescendents = fSegmentElement.Descendants();
						foreach(XElement fDescendent in fDescendents)
						{
							string sElementName = fDescendent.Name.ToString();
							string sElementValue = fDescendent.Value.ToString().Trim();

							lValidatorName.Add(sElementName);
							lValidatorParamater.Add(sElementValue);
						}
						
						if(lValidatorName.Count > 0)
						{
							SegmentData fSegmentData = new SegmentData();
							fSegmentData.m_sName = sName;
							fSegmentData.SetValidatorName(lValidatorName.ToArray());
							fSegmentData.m_vValidatorParamater = lValidatorParamater.ToArray();
							lResult.Add(fSegmentData);
						}
					}
				}
			}
			
			m_vSegments = lResult.ToArray();

			SortSegments();
		}

		/// <summary>
		/// Linear scan; true when any name equals INHERIT_KEY.
		/// </summary>
		protected static bool ContainsInheritKey(string[] vNames)
		{
			bool bInherit = false;
			for(int i=0; i<vNames.Length; i++)
			{
				if(vNames[i] == PlayerSegmentSystem.INHERIT_KEY)
				{
					bInherit = true;
					break;
				}
			}
			return bInherit;
		}

		/// <summary>
		/// Expects a SegmentValidators root; each Validator element with a name attribute and
		/// nonblank text becomes an eval validator whose command is that trimmed text, with an
		/// optional cooldown attribute in seconds. Blank validators are skipped and names already
		/// registered are replaced.
		/// </summary>
		public void LoadXmlValidatorsEval(string sXmlSource)
		{
			if(string.IsNullOrEmpty(sXmlSource))
			{
				return;
			}
			
			XDocument fDocument = XDocument.Parse(sXmlSource);
			
			//Parse Validators
			XElement fConfigsElement = fDocument.Element("SegmentValidators");
			IEnumerable<XElement> fValidatorCollections = fConfigsElement.Descendants("Validator");
			foreach(XElement fValidatorElement in fValidatorCollections)
			{
				XAttribute fNameAttribute = fValidatorElement.Attribute("name");
				if(fNameAttribute != null)
				{
					string sName = fNameAttribute.Value;
					string sContent = fValidatorElement.Value;
					if(sContent != null)
					{
						sContent = sContent.Trim();
					}
					if(string.IsNullOrEmpty(sContent))
					{
						continue;
					}

					PlayerSegmentSystemValidatorEval pValidatorScript = new PlayerSegmentSystemValidatorEval();
					pValidatorScript.m_sName = sName;
					pValidatorScript.m_sCommand = sContent;

					//[Optional] Parse validator coodlown per item
					{
						float? oCooldown = GetFloatAttribute(fValidatorElement, "cooldown");
						if(oCooldown.HasValue)
						{
							pValidatorScript.SetCooldown(oCooldown.Value);
						}
					}
					
					this.AddValidator(pValidatorScript);
				}
			}
			
			//[Optional] Parse default validator cooldown
			{
				// Only the first cooldown element anywhere under the root counts; its value
				// attribute is in seconds and becomes ticks, e.g. 2.5 gives 25,000,000. A missing
				// or empty value leaves the current default.
				fValidatorCollections = fConfigsElement.Descendants("cooldown");
				if(fValidatorCollections != null)
				{
					using(IEnumerator<XElement> fValidatorEnumerator = fValidatorCollections.GetEnumerator())
					{
						if(fValidatorEnumerator.MoveNext())
						{
							XElement fValidatorElement = fValidatorEnumerator.Current;
							float? oCooldown = GetFloatAttribute(fValidatorElement, "value");
							if(oCooldown.HasValue)
							{
								this.m_iDefaultValidatorCooldown = (long)((float?)(1e7f * oCooldown.Value)).Value;
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Returns null when the attribute is absent or empty so callers can tell "not set" from a
        /// value; otherwise converts through the ToFloat extension with 0f as its argument.
        /// </summary>
        protected float? GetFloatAttribute(XElement pElement, string sAttribute)
		{
            float? oResult = default(float?);
			XAttribute fAttribute = pElement.Attribute(sAttribute);
			if(fAttribute != null)
			{
				string sValue = fAttribute.Value;
				if(string.IsNullOrEmpty(sValue) == false)
				{
					oResult = sValue.ToFloat(0f);
				}
			}
			return oResult;
		}

		/// <summary>
		/// Moves segments flagged with the inherit key behind all others and keeps file order
		/// within each group; m_iIndex stores the original position first because Array.Sort is not
		/// stable. For example, [A(inherit), B, C] becomes [B, C, A]. If a validator's value calls
		/// GetTags, that reentrant call gets the partial list, which by then holds every
		/// non-inheriting result.
		/// </summary>
		public void SortSegments()
		{
			if(m_vSegments != null)
			{
				for(int i=0; i<m_vSegments.Length; i++)
				{
					m_vSegments[i].m_iIndex = i;
				}
				
				Array.Sort(m_vSegments, (SegmentData x, SegmentData y)=>
				{
					int iCompareResult = 0;
					if(iCompareResult == 0)
					{
						if(x.HasInherit() ^ y.HasInherit())
						{
							if(x.HasInherit())
							{
								iCompareResult = 1;
							}
							else
							{
								iCompareResult = -1;
							}
						}
					}
					if(iCompareResult == 0)
					{
						iCompareResult = x.m_iIndex.CompareTo(y.m_iIndex);
					}
					return iCompareResult;
				});
			}
		}
		#endregion

        /// <summary>
        /// Evaluates every segment in sorted order and returns the names whose validator pairs all
        /// pass; with no segment list loaded it returns an empty array.
        /// </summary>
        public string[] GetTags()
		{
			if(m_vSegments == null)
			{
                return new string[0];
			}
			
			//Guard to Reentrance	
			if(m_iGetTagCount > 0)
			{
				m_iGetTagCount ++;
                if(m_lTagResult != null)
                {
    				return m_lTagResult.ToArray();
                }
                return new string[0];
			}
			m_iGetTagCount = 1;
			try
			{

			// Assigned before the loop so reentrant calls see this pass's partial results.
			m_lTagResult = new List<string>(m_vSegments.Length);
			
			for(int i=0; i<m_vSegments.Length; i++)
			{
				SegmentData fSegmentData = m_vSegments[i];
				
				if(fSegmentData != null)
				{
					bool bValidated = true;
					
					// All pairs must pass. A failing validator stops this segment early; a name
					// with no registered validator also fails it, while a registered null entry
					// counts as passing.
					for(int j=0; j<fSegmentData.GetValidatorName().Length; j++)
					{
						string sValidatorName = fSegmentData.GetValidatorName()[j];
						string sValidationParameters = fSegmentData.m_vValidatorParamater[j];
						
						PlayerSegmentSystemValidator fValidator;
						if(m_dValidators.TryGetValue(sValidatorName, out fValidator))
						{
							if(fValidator != null)
							{
								bool bResult = fValidator.IsInSegment(sValidationParameters);
								if(bResult == false)
								{
									bValidated = false;
									break;
								}
							}
						}
						else
						{
							bValidated = false;
						}
					}

					if(bValidated)
					{
						m_lTagResult.Add(fSegmentData.m_sName);
					}
				}
			}
			
			}
			finally
			{
				// Reset in finally so an exception from a validator does not leave GetTags stuck
				// answering with partial results.
				m_iGetTagCount = 0;
			}
			return m_lTagResult.ToArray();
		}
		
		/// <summary>
		/// False when no singleton exists; otherwise evaluates all tags again, subject to each
		/// validator's cache, and then checks the name.
		/// </summary>
		public static bool HasTag(string sSegmentName)
		{
			bool bResult = false;
			
			if(HasInstance())
			{
				string[] vTagResult = PlayerSegmentSystem.GetInstance().GetTags();
				bResult = HasTag(vTagResult, sSegmentName);
			}
			
			return bResult;
		}
		
		/// <summary>
		/// Matches the name against each tag with the full rule syntax of IsValueInSegment (lists,
		/// ranges, the not prefix); a null or empty name matches even an empty tag array.
		/// </summary>
		public static bool HasTag(string[] vTagSource, string sSegmentName)
		{
			bool bResult = false;
			
			if(vTagSource != null)
			{
				bResult = PlayerSegmentSystemValidator.IsValueInSegment(vTagSource, sSegmentName);
			}
			return bResult;
		}

		public long GetDefaultCooldown()
		{
			return m_iDefaultValidatorCooldown;
		}

		#region [Inner Class]
		/// <summary>
		/// One parsed segment: a name plus parallel arrays of validator names and parameters, where
		/// index j of one pairs with index j of the other. The inherit flag is computed only in
		/// SetValidatorName, so names must be set through it.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
		public class SegmentData
		{
	        #region [Debugger]
	        public string DebuggerDisplay { get { return string.Format("Name={0}, {1} validators", this.m_sName, this.m_vValidatorName == null ? 0 : this.m_vValidatorName.Length); } }
	        #endregion
	
	        public string m_sName;

			protected string[] m_vValidatorName;
			public string[] m_vValidatorParamater;

			protected bool m_bContainsInherit;
			/// <summary>
			/// Position in load order, written by SortSegments and used as its tiebreak.
			/// </summary>
			public int m_iIndex;

			public void SetValidatorName(string[] vValidatorName)
			{
				this.m_vValidatorName = vValidatorName;
				this.m_bContainsInherit = PlayerSegmentSystem.ContainsInheritKey(vValidatorName);
			}

			public string[] GetValidatorName()
			{
				return m_vValidatorName;
			}
			
			public bool HasInherit()
			{
				return m_bContainsInherit;
			}

			public string[] GetValidatorParamater()
			{
				return m_vValidatorParamater;
			}
		}
		#endregion
	}
