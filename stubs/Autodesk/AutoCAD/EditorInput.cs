// Stand-in for the Autodesk host API (Autodesk.AutoCAD.EditorInput): only the members this project calls.
using System.IO;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK, Cancel, Error }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptStringOptions
    {
        public PromptStringOptions(string message) { Message = message; }
        internal string Message { get; }
        public string DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    public class KeywordCollection
    {
        internal List<string> Items { get; } = [];
        public string Default { get; set; }
        public void Add(string keyword) => Items.Add(keyword);
    }

    public class PromptKeywordOptions
    {
        public PromptKeywordOptions(string message) { Message = message; }
        internal string Message { get; }
        public KeywordCollection Keywords { get; } = new();
        public bool AllowNone { get; set; }
        public bool AppendKeywordsToMessage { get; set; }
    }

    // Answers prompts line by line from Input and writes prompts and messages to Output.
    public class Editor
    {
        internal Editor() { }

        public TextReader Input { get; set; } = TextReader.Null;
        public TextWriter Output { get; set; } = new StringWriter();

        public void WriteMessage(string message) => Output.Write(message);

        private string Prompt(string message)
        {
            Output.WriteLine(message);
            return Input.ReadLine();
        }

        public PromptResult GetString(PromptStringOptions options) => Prompt(options.Message) switch
        {
            null => new(PromptStatus.Cancel, ""),
            "" => new(PromptStatus.OK, options.UseDefaultValue ? options.DefaultValue : ""),
            var text => new(PromptStatus.OK, text),
        };

        /// <summary>
        /// AllowNone is not read, and an unknown keyword gives Error. AutoCAD returns None for an
        /// empty reply with no default when AllowNone is set, and it prompts again after an unknown
        /// keyword.
        /// </summary>
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            var keywords = options.Keywords;
            var line = Prompt(options.AppendKeywordsToMessage ? $"{options.Message} [{string.Join("/", keywords.Items)}]" : options.Message);
            if (line == null) return new(PromptStatus.Cancel, "");
            if (line == "") return new(PromptStatus.OK, keywords.Default ?? "");
            var match = keywords.Items.FirstOrDefault(k => string.Equals(k.TrimStart('_'), line.TrimStart('_'), StringComparison.OrdinalIgnoreCase));
            return match == null ? new(PromptStatus.Error, "") : new(PromptStatus.OK, match);
        }
    }
}
