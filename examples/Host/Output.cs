// Collects what the app writes to the console on the UI thread (such as FileSaver's "saved <path>") for the host's answer.
using System.Text;
using DeviceStub;

namespace Host;

sealed class Output(TextWriter console) : TextWriter
{
    readonly StringBuilder line = new();
    readonly List<string> lines = new();

    public TextWriter Console { get; } = console;

    public override Encoding Encoding => Console.Encoding;

    public void Add(string text)
    {
        lock (lines)
            lines.Add(text);
    }

    /// <summary>The lines collected since the last call.</summary>
    public List<string> Take()
    {
        lock (lines)
        {
            var taken = lines.ToList();
            lines.Clear();
            return taken;
        }
    }

    public override void Write(char value)
    {
        if (Phone.Ui?.IsCurrent != true)
        {
            Console.Write(value);
            return;
        }
        if (value == '\n')
        {
            Add(line.ToString().TrimEnd('\r'));
            line.Clear();
        }
        else
            line.Append(value);
    }

    public override void Write(string value)
    {
        foreach (var c in value ?? "")
            Write(c);
    }
}
