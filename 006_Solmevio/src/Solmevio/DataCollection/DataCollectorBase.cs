/*
 * Shared base for the collector components, storing each collector's data as a JSON file under a
 * userReport folder in the app's persistent data path, named after the collector's
 * RenrenorDataCollectType member. Subclasses override GetDataCollectorType to pick the file, and
 * SerializeData or GetSave to decide what goes in it. Save writes GetSave's text, LoadSave reads
 * it back as a Hashtable, and ClearSave deletes it. The base type number is -1, which fails the
 * enum check, so no file is touched for a collector that does not override it.
 */
using System;
using UnityEngine;
using System.Collections;
using System.IO;

namespace Solmevio.DataCollection
{
    /// <summary>
    /// RequireComponent makes Unity add a DataCollectorManager to the same GameObject when a
    /// collector is added.
    /// </summary>
    [Serializable]
    
    [RequireComponent(typeof(DataCollectorManager))]
    public abstract class DataCollectorBase : MonoBehaviour, IDataCollector
    {
        /// <summary>
        /// Relative folder appended to Application.persistentDataPath; the trailing slash matters
        /// because the file name is concatenated straight after it.
        /// </summary>
        protected const string BASE_DATA_PATH = "userReport/";

        protected DateTime vp;
        
        /// <summary>
        /// Backs IsEnabled; false until SetEnabled(true), and Save writes nothing while it is
        /// false.
        /// </summary>
        protected bool m_bIsEnabled;

        public virtual void Init()
        {
        }

        public virtual Hashtable SerializeData()
        {
            return null;
        }

        public virtual int GetDataCollectorType()
        {
            return -1;
        }

        public virtual bool IsEnabled()
        {
            return m_bIsEnabled;
        }

        public virtual void SetEnabled(bool bEnabled)
        {
            m_bIsEnabled = bEnabled;
        }

        public virtual void Save(bool bMerge = false)
        {
            if (!IsEnabled())
            {
                return;
            }

            // Casting to the enum and concatenating gives the member name, e.g. "FPS"; an
            // undefined number gives its digits, e.g. "-1", which IsDefined then rejects because
            // it checks names.
            string sDataType = (RenrenorDataCollectType)GetDataCollectorType() + "";
            
            if (!Enum.IsDefined(typeof(RenrenorDataCollectType), sDataType))
            {
                // not defined bailing out
                return;
            }


            // What GetSave gives is written, so a collector keeps its counts there even when
            // SerializeData returns null.
            string sSave = GetSave();

            string sDataPath = Application.persistentDataPath + "/" + BASE_DATA_PATH;
            
            // Creates the folder on the first save so it exists before the file is written.
            if (!Directory.Exists(sDataPath))
            {
                Directory.CreateDirectory(sDataPath);
            }

            // For the FPS collector this yields ".../userReport/FPS.dat".
            FileManager.WriteAllBytes(sDataPath + sDataType + ".dat",
                                      ByteConversor.StringToByte(sSave, false));
        }

        protected virtual Hashtable MergeData(Hashtable hashToMerge)
        {
            return null;
        }

        /// <summary>
        /// Returns null when the type is undefined, the file is missing, the text does not decode
        /// to a JSON object, or reading or decoding throws; a thrown error is logged, not rethrown.
        /// </summary>
        protected Hashtable LoadSave()
        {
            string sDataType = (RenrenorDataCollectType)GetDataCollectorType() + "";

            if (Enum.IsDefined(typeof(RenrenorDataCollectType), sDataType))
            {
                try
                {
                    string sDataPath = Application.persistentDataPath + "/" + BASE_DATA_PATH + sDataType + ".dat";
                    if (FileManager.Exists(sDataPath))
                    {
                        byte[] arrByteData = FileManager.ReadAllBytes(sDataPath);
                        string sHashCoded = ByteConversor.ByteToString(arrByteData, false);

                        var hashData = MiniJSON.JsonDecode(sHashCoded) as Hashtable;
                        if (null != hashData)
                        {
                            return hashData;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("An error has ocurred while trying to decode data:" + ex.StackTrace);
                }
            }
           
            return null;
        }

        public virtual void ClearSave()
        {
            // Unlike Save, this does not check IsEnabled, so it deletes the file even for a
            // disabled collector.
            string sDataType = (RenrenorDataCollectType)GetDataCollectorType() + "";

            if (Enum.IsDefined(typeof(RenrenorDataCollectType), sDataType))
            {
                string sDataPath = Application.persistentDataPath + "/" + BASE_DATA_PATH + sDataType + ".dat";
                if (FileManager.Exists(sDataPath))
                {
                    FileManager.DeleteFile(sDataPath);
                }
            }
        }

        public virtual string GetSave()
        {
            // Subclasses whose SerializeData returns null pass that null to the encoder.
            Hashtable hash = SerializeData();
            return MiniJSON.JsonEncode(hash);
        }

        protected void Log(string msg)
        {
            WW.debug.log(WW.debug.cat.Html, "[" + "DataCollector" + "]" + msg);
        }
    }
}
