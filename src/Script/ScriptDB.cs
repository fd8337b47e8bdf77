/*
 * Loads every script from the scripts file in the content directory and looks scripts up by name.
 * Init must run before GetScript, because _data is null until then.
 */
using System.IO;
using Shipwreck.Content;
using Shipwreck.Utility;

namespace Shipwreck.Script
{
    public static class ScriptDB
    {
        #region Fields

        private static ScriptDBData _data;

        #endregion

        #region Methods

        public static ScriptData GetScript(string name)
        {
            return _data.Scripts[name];
        }

        public static void Init()
        {
            _data = ContentFileHelper.ReadFile<ScriptDBData>(Path.GetFullPath(Path.Combine(Constants.ContentDirectory, "scripts")), ScriptReader.Read);
        }

        #endregion
    }
}
