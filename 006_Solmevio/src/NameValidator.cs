/*
 * Checks player-entered names in three ways: it finds and masks bad words from a downloaded word
 * list, checks characters by a rule chosen by a validation mode from the server definitions, and
 * sets min/max length limits. The word list, the mode and the limits are each loaded into static
 * fields on first use and then reused. The mode cache is cleared again when a map-change event
 * arrives with a first parameter of 0.
 */
using System.Text.RegularExpressions;
using UnityEngine;


public class NameValidator
{

   private static string[] m_sBadWordsList = null;

   /// <summary>
   /// Treats every line of the word list as its own case-insensitive regex; a blank line matches
   /// only the empty string, which is not counted as a hit.
   /// </summary>
   public static bool HasBadWords(string text)
   {
      var badWordsList = GetBadWordList();

      foreach (var item in badWordsList)
      {
         string pattern = item.Replace("\r", string.Empty);

         try
         {

            Match m = Regex.Match(text, pattern, RegexOptions.IgnoreCase);
            if (m.Value != string.Empty)
            {
               return true;
            }
         }
         catch (System.Exception)
         {
            // A pattern that fails to parse logs and returns false at once, so the patterns after
            // it are not checked for this text.
            Debug.LogError("regex error with " + pattern);
            return false;
         }
      }

      return false;
   }

   public static bool IsEmpty(string text)
   {
      if (text.Length > 0)
      {
         return false;
      }
      else
      {
         return true;
      }
   }

   public static bool HasJustSpaces(string text)
   {

      for (int i = 0; i < text.Length; ++i)
      {
         if (text[i] != ' ')
         {
            return false;
         }
      }
      return true;
   }

   /// <summary>
   /// Replaces the bad words.
   /// </summary>
   /// <returns>The bad words.</returns>
   /// <param name="text">Text.</param>
   public static string ReplaceBadWords(string text)
   {

      // GetBadWords returns all words joined into one alternation, so each matching word, plus any
      // digits or underscores attached to it, becomes four asterisks.
      text = Regex.Replace(text, GetBadWords(), "****", RegexOptions.IgnoreCase);

      return text;
   }

   /// <summary>
   /// Determines whether the specified sText contains invalid characters.
   /// </summary>
   /// <returns><c>true</c> if the specified sText contains invalid characters; otherwise, <c>false</c>.</returns>
   /// <param name="sText">Text.</param>
   /// <param name="pFieldValidator">Text Field Validator (in case of ATLAS Validator).</param>
   public static bool ContainsInvalidCharacters(string sText, UITextField pFieldValidator)
   {
      // result means "the text is acceptable" and is negated on return; null or empty text sets it
      // to true, so such text is reported as having no invalid characters.
      bool result = false;


      if(string.IsNullOrEmpty(sText))
      {
         result = true;
      }
      else
      {

         NAME_VALIDATION eValidation = GetNameValidationMode();


         if(eValidation == NAME_VALIDATION.Default)
         {
            // Default mode accepts only ASCII letters, digits and spaces, so "Ana 2" passes and
            // "Ana_2" is reported invalid.
            if (Regex.IsMatch(sText, @"^[a-zA-Z0-9 ]+$"))
            {
               result = true;
            }
            else
            {
               result = false;
            }
         }
         else
         {
            if(eValidation == NAME_VALIDATION.Atlas)
            {
               // Atlas mode accepts the text only when it equals the string shown by the field's
               // sprite text; with no sprite text, result stays false and the text counts as
               // invalid.
               if(pFieldValidator.spriteText != null)
               {
                  string sDisplayText = pFieldValidator.spriteText.GetDisplayString();
                  if (sText == sDisplayText)
                  {
                     result = true;
                  }
                  else
                  {
                     result = false;
                  }
               }
            }
            else
            {
               if(eValidation == NAME_VALIDATION.None)
               {
                  result = true;
               }
            }
         }

      }
      return !result;
   }

   static System.Nullable<NAME_VALIDATION> m_eValidationMode;

   public static NAME_VALIDATION GetNameValidationMode()
   {
      if(!m_eValidationMode.HasValue)
      {
         // The handler is added each time the cache is empty. On a map-change event whose first
         // parameter is 0, it clears the cache so the next call rereads the server value, and it
         // calls Cancel on the event.
         RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnMapChange, (pEvent) =>
         {
            int iParam = pEvent.GetParam<int>(0);
            if(iParam == 0)
            {
               m_eValidationMode = null;
               pEvent.Cancel();
            }

         });
         if(WebServiceHandler.GetInstance().m_ServerDefs != null)
         {
            m_eValidationMode = (NAME_VALIDATION)WebServiceHandler.GetInstance().m_ServerDefs.GetNameValidationMode();
         }
         else
         {
            m_eValidationMode = NAME_VALIDATION.Default;
         }
      }

      return m_eValidationMode.Value;
   }

   public static bool ContainsInvalidCharacters(UITextField pFieldValidator)
   {
      if(pFieldValidator == null)
      {
         return false;
      }

      return ContainsInvalidCharacters(pFieldValidator.Text, pFieldValidator);
   }

   private static string[] GetBadWordList()
   {
      if (m_sBadWordsList == null || m_sBadWordsList.Length == 0)
      {
         var path = GameDataDownloader.GetInstance().GetFile(GameDataDownloader.FILES.BadWords, false);
         // The file contents are split on line feeds only; HasBadWords strips any leftover
         // carriage returns from each pattern.
         m_sBadWordsList = path.Split('\n');
      }
      return m_sBadWordsList;
   }

   private static string m_sBadWordsAsset;


   private static string GetBadWords()
   {
      if (m_sBadWordsAsset == null)
      {
         string sBadwords = GameDataDownloader.GetInstance().GetFile(GameDataDownloader.FILES.BadWords, false);
         RegisterBadwords(sBadwords);
         if (m_sBadWordsAsset == null)
         {
            Debug.LogError("[NameValidator] Bad words path(s) is invalid.");
            return string.Empty;
         }
      }
      return m_sBadWordsAsset;
   }

   public static void RegisterBadwords(string sTxtDoc)
   {

      // Example: "foo\r\nbar\n" becomes "foo\nbar", then \b([_\d])*(foo\nbar)([_\d])*\b, and the
      // last step turns the line feeds into alternation, giving \b([_\d])*(foo|bar)([_\d])*\b,
      // which matches "foo", "_foo12" or "bar" as whole words.
      m_sBadWordsAsset = string.Join("\n", sTxtDoc.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
      m_sBadWordsAsset = (m_sBadWordsAsset).Insert(0, "\\b([_\\d])*(") + ")([_\\d])*\\b";
      m_sBadWordsAsset = m_sBadWordsAsset.Replace("\r\n", "|").Replace("\n", "|").Replace("\r", "|");


   }

   private static System.Nullable<int> m_iCharactersMin;
   public static int GetCharactersMin()
   {
      InitMinMaxCharacters();

      return m_iCharactersMin.Value;

   }

   private static System.Nullable<int> m_iCharactersMax;

   public static int GetCharactersMax()
   {

      InitMinMaxCharacters();

      return m_iCharactersMax.Value;
   }

   protected static void InitMinMaxCharacters()
   {
      // Runs only while both limits are unset. Server values fill them, and missing entries fall
      // back to 3 and 15, so a server array {4} gives min 4 and max 15.
      if(!m_iCharactersMin.HasValue && !m_iCharactersMax.HasValue)
      {
         int[] vValues;
         if(WebServiceHandler.GetInstance() != null && WebServiceHandler.GetInstance().m_ServerDefs != null)
         {
            vValues = WebServiceHandler.GetInstance().m_ServerDefs.GetNameValidationChars();

         }
         else
         {
            vValues = new int[]
            {
               3,
               15
            };
         }

         if(vValues.Length > 0)
         {
            m_iCharactersMin = vValues[0];
         }
         else
         {
            m_iCharactersMin = 3;
         }

         if(vValues.Length > 1)
         {
            m_iCharactersMax = vValues[1];
         }
         else
         {
            m_iCharactersMax = 15;
         }
      }
   }
}
