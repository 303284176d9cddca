/*
 * Holds indentation and null-property settings. Indent returns IndentSpaces times
 * CurrentIndentLevel spaces, e.g. 8 at level 2 with Default, and the copy constructor keeps the
 * spacing and flag but sets a new level.
 */
namespace PaymentGateway.Helper
{
    public struct ExceptionOptions
    {
        public static readonly ExceptionOptions Default = new ExceptionOptions
        {
            CurrentIndentLevel = 0,
            IndentSpaces = 4,
            OmitNullProperties = true
        };

        public ExceptionOptions(ExceptionOptions options, int currentIndent)
        {
            this.CurrentIndentLevel = currentIndent;
            this.IndentSpaces = options.IndentSpaces;
            this.OmitNullProperties = options.OmitNullProperties;
        }

        public string Indent => new string(' ', this.IndentSpaces * this.CurrentIndentLevel);

        public int CurrentIndentLevel { get; set; }

        public int IndentSpaces { get; set; }

        public bool OmitNullProperties { get; set; }
    }
}
