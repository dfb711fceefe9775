using log4net;
using ValleVia.Constants;
using ValleVia.Helpers;

namespace ValleVia.Services
{
    /// <summary>
    /// The application's settings, kept in an INI file ([SECTION] lines, then KEY=VALUE lines) in
    /// the program's folder under the local application data folder. Values live in memory once
    /// read; a missing value reads as its default from GPAIniConstants.
    /// </summary>
    public class GPAIniService
    {
        private static readonly ILog Logger = LogManager.GetLogger(GPAAssemblyHelper.RemoveNamespaceFromType(typeof(GPAIniService)));

        private static readonly Lazy<GPAIniService> _instance = new(() => new GPAIniService());
        public static GPAIniService Instance => _instance.Value;

        private readonly string _iniFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), GPALogConstants.ROOT_LOG_DIRECTORY_NAME, "settings.ini");

        private readonly Dictionary<string, Dictionary<string, string>> _sections = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Saves are not always awaited by their callers, so they run one after another.
        /// </summary>
        private readonly SemaphoreSlim _saving = new(1, 1);

        /// <summary>
        /// Reads the file into memory, then writes it back with every default it lacked. It completes
        /// without yielding (the save is not awaited), so the settings, theme and texts are in place
        /// before WPF makes the startup window.
        /// </summary>
        public Task InitializeAsync()
        {
            if (File.Exists(_iniFilePath))
            {
                string? section = null;
                foreach (var rawLine in File.ReadAllLines(_iniFilePath))
                {
                    var line = rawLine.Trim();
                    if (line.StartsWith('[') && line.EndsWith(']'))
                    {
                        section = line[1..^1].Trim();
                        continue;
                    }

                    var equals = line.IndexOf('=');
                    if (section != null && equals > 0 && !line.StartsWith(';'))
                    {
                        SetValue(section, line[..equals].Trim(), line[(equals + 1)..].Trim());
                    }
                }
            }

            foreach (var (section, defaults) in GPAIniConstants.GPAIniDefaultMap.All)
            {
                foreach (var (key, value) in defaults)
                {
                    lock (_sections)
                    {
                        if (!_sections.TryGetValue(section, out var keys) || !keys.ContainsKey(key))
                            SetValue(section, key, value);
                    }
                }
            }

            _ = SaveAsync();
            return Task.CompletedTask;
        }

        public string GetValue(string section, string key)
        {
            lock (_sections)
            {
                if (_sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var value))
                    return value;
            }

            return GPAIniConstants.GPAIniDefaultMap.All.TryGetValue(section, out var defaults) && defaults.TryGetValue(key, out var defaultValue)
                ? defaultValue
                : string.Empty;
        }

        public void SetValue(string section, string key, string value)
        {
            lock (_sections)
            {
                if (!_sections.TryGetValue(section, out var keys))
                {
                    keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    _sections[section] = keys;
                }
                keys[key] = value;
            }
        }

        public async Task SaveAsync()
        {
            await _saving.WaitAsync();
            try
            {
                string content;
                lock (_sections)
                {
                    content = string.Concat(_sections.Select(section =>
                        $"[{section.Key}]{Environment.NewLine}" + string.Concat(section.Value.Select(kv => $"{kv.Key}={kv.Value}{Environment.NewLine}"))));
                }

                Directory.CreateDirectory(Path.GetDirectoryName(_iniFilePath)!);
                await File.WriteAllTextAsync(_iniFilePath, content);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                _saving.Release();
            }
        }

        /// <summary>
        /// Saves once every save still running has finished, so the file holds the last values
        /// when the application quits.
        /// </summary>
        public Task SaveWaitForQuitAppAsync() => SaveAsync();
    }
}
