// Stand-in only (no real voice label service): POST https://labelintent.example/api/v2/generatelabeldata, which
// takes the app's VoiceInput ({"Transcription": "…", "PrintAsNumeral": true}, header Ocp-Apim-Subscription-Key) and
// answers a JSON list of labels shaped as the app's OpenAILabel (TextAlignment, Textlines, Copies, SerialIncrement,
// SerialStart, SerialEnd, Length, RepeatCount, IsWrap). The labels are computed from the text, by these rules
// (words are matched without regard to case; a number N is digits, e.g. 2 or 2.5, or number words up to the
// thousands, e.g. "twenty five"):
//   1. "next label" starts another label; each non-empty piece of the text gives one label, in order.
//   2. "N labels", "N label", "N copies", "N copy": Copies = N (else 1).
//   3. "N inches" / "N mm" / "N cm" (also spelled out, with "length of" before or "long" after): Length = N in
//      inches (else 0, which the app takes as fit to content).
//   4. "align(ed) [to the] left|right|center|top|bottom", "left|right|… aligned/justified", "centered":
//      TextAlignment Left, Right, Center, Top or Bottom (middle and centre are Center; else none).
//   5. "repeat(ed) N times": RepeatCount = N (else 0).
//   6. "increment(ed/ing) by N", "count(ing) (up) by N", "step(ping) by N", "in steps of N": SerialIncrement = N
//      (else 1).
//   7. "[from] X to|through|thru Y", X and Y numbers or letters followed by digits (A1 to A9): SerialStart = X,
//      SerialEnd = Y as written with digits; the text keeps X in the range's place.
//   8. "cable wrap", "wire wrap", "wrap(s/ped)" (and a "label(s)" after it): IsWrap = true.
//   Each phrase found is taken out of the text. What follows "says", "say", "saying", "reads", "reading" or "with
//   (the) text" is the label's text; without one of them, the rest less the leading words please, create, make,
//   print, generate, a, an, new, label(s), of, for, with, me. Its edges lose punctuation and a dangling "and"/"with".
//   9. "new line", "next line", "newline", "line break" split the text into Textlines (empty lines are dropped).
//  10. In the text lines, PrintAsNumeral true writes number words as digits ("rack two" -> "rack 2"); false writes
//      whole numbers (no leading zero, below a million) as words ("rack 2" -> "rack two").
// Text that is empty or only spaces gets 400 with an empty body (the app reads no labels); a request without the
// subscription key header gets 401 as the service's gateway answers.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace WebServicesStandIn
{
    public sealed class VoiceLabelService
    {
        static readonly string[] Units =
        {
            "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve",
            "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen",
        };
        static readonly string[] Tens = { "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };
        static readonly string Word = $@"\b(?:{string.Join("|", Units.Concat(Tens.Skip(2)).Append("hundred").Append("thousand"))})\b";
        static readonly string Words = $@"{Word}(?:[\s-]+(?:and[\s-]+)?{Word})*";
        static readonly string N = $@"(\b\d+(?:\.\d+)?\b|{Words})";
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        static readonly Regex NextLabel = new Regex(@"\bnext\s+label\b", Options);
        static readonly Regex CopiesPhrase = new Regex($@"{N}\s+(?:labels?|copies|copy)\b", Options);
        static readonly Regex LengthPhrase = new Regex($@"(?:\b(?:a\s+)?length\s+of\s+)?{N}\s*(inch(?:es)?|mm|millimet(?:er|re)s?|cm|centimet(?:er|re)s?)\b(?:\s+long\b)?", Options);
        static readonly Regex AlignmentPhrase = new Regex(@"\b(?:(?:align(?:ed)?|justif(?:y|ied))\s+(?:to\s+(?:the\s+)?|on\s+the\s+)?(left|right|center|centre|middle|top|bottom)|(left|right|center|centre|middle|top|bottom)[\s-](?:aligned|justified|alignment)|(centered|centred))\b", Options);
        static readonly Regex RepeatPhrase = new Regex($@"\brepeat(?:ed)?\s+{N}\s+times\b", Options);
        static readonly Regex IncrementPhrase = new Regex($@"\b(?:(?:increment(?:ed|ing)?|count(?:ing)?(?:\s+up)?|step(?:ping)?)\s+by|in\s+steps\s+of)\s+{N}", Options);
        static readonly Regex RangePhrase = new Regex($@"\b(?:from\s+)?(\b[a-z]+\d+\b|{Words}|\b\d+\b)\s+(?:to|through|thru)\s+(\b[a-z]+\d+\b|{Words}|\b\d+\b)", Options);
        static readonly Regex WrapPhrase = new Regex(@"\b(?:(?:cable|wire)\s+)?wrap(?:s|ped)?\b(?:\s+labels?\b)?", Options);
        static readonly Regex SaysPhrase = new Regex(@"\b(?:says|say|saying|reads|reading|with\s+(?:the\s+)?text)\b[\s:,]*", Options);
        static readonly Regex LeadingWords = new Regex(@"^(?:(?:please|create|make|print|generate|a|an|new|labels?|of|for|with|me)\b[\s,]*)+", Options);
        static readonly Regex Edges = new Regex(@"^[\s,.;:!?]+|(?:[\s,.;:!?]+|\s+(?:and|with))+$", Options);
        static readonly Regex LineBreak = new Regex(@"\b(?:new|next)\s+line\b|\bnewline\b|\bline\s+break\b", Options);
        static readonly Regex NumberWords = new Regex(Words, Options);
        static readonly Regex Digits = new Regex(@"(?<![\w.,])(?:0|[1-9]\d{0,5})(?!\w|[.,]\d)", Options);

        public StandInResponse Handle(StandInRequest request)
        {
            if (request.Method != "POST" || request.Path != "/api/v2/generatelabeldata")
                return StandInResponse.Error(404, "Not Found", "Resource not found");
            if (request.Header("Ocp-Apim-Subscription-Key") == null)
                return new StandInResponse(401, "Access Denied", JsonSerializer.Serialize(new { statusCode = 401, message = "Access denied due to missing subscription key." }));
            VoiceInput input;
            try
            {
                input = JsonSerializer.Deserialize<VoiceInput>(request.BodyText, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (JsonException)
            {
                return new StandInResponse(400, "Bad Request");
            }
            if (string.IsNullOrWhiteSpace(input?.Transcription))
                return new StandInResponse(400, "Bad Request");

            var labels = NextLabel.Split(input.Transcription)
                .Where(piece => !string.IsNullOrWhiteSpace(Edges.Replace(piece, string.Empty)))
                .Select(piece => Label(piece, input.PrintAsNumeral))
                .ToList();
            return StandInResponse.Json(labels);
        }

        static LabelData Label(string text, bool printAsNumeral)
        {
            var label = new LabelData();
            text = Take(text, CopiesPhrase, m => label.Copies = (int)Value(m.Groups[1].Value));
            text = Take(text, LengthPhrase, m =>
            {
                var unit = m.Groups[2].Value.ToLowerInvariant();
                var divisor = unit.StartsWith("m") ? 25.4 : unit.StartsWith("c") ? 2.54 : 1;
                label.Length = Math.Round(Value(m.Groups[1].Value) / divisor, 3);
            });
            text = Take(text, AlignmentPhrase, m =>
            {
                var word = (m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value).ToLowerInvariant();
                label.TextAlignment = word switch
                {
                    "left" => "Left",
                    "right" => "Right",
                    "top" => "Top",
                    "bottom" => "Bottom",
                    _ => "Center",
                };
            });
            text = Take(text, RepeatPhrase, m => label.RepeatCount = (int)Value(m.Groups[1].Value));
            text = Take(text, IncrementPhrase, m => label.SerialIncrement = (int)Value(m.Groups[1].Value));
            var range = RangePhrase.Match(text);
            if (range.Success)
            {
                label.SerialStart = Serial(range.Groups[1].Value);
                label.SerialEnd = Serial(range.Groups[2].Value);
                text = text[..range.Index] + range.Groups[1].Value + text[(range.Index + range.Length)..];
            }
            text = Take(text, WrapPhrase, m => label.IsWrap = true);

            var says = SaysPhrase.Match(text);
            text = says.Success ? text[(says.Index + says.Length)..] : LeadingWords.Replace(Edges.Replace(text, string.Empty), string.Empty);
            label.Textlines = LineBreak.Split(Regex.Replace(text, @"\s+", " "))
                .Select(line => Edges.Replace(line, string.Empty))
                .Where(line => line.Length > 0)
                .Select(line => printAsNumeral
                    ? NumberWords.Replace(line, m => Value(m.Value).ToString(CultureInfo.InvariantCulture))
                    : Digits.Replace(line, m => Spell(long.Parse(m.Value))))
                .ToList();
            return label;
        }

        /// <summary>Takes the first match of the phrase out of the text, handing it to the setter.</summary>
        static string Take(string text, Regex phrase, Action<Match> set)
        {
            var match = phrase.Match(text);
            if (!match.Success)
                return text;
            set(match);
            return text[..match.Index] + " " + text[(match.Index + match.Length)..];
        }

        static string Serial(string value) => NumberWords.IsMatch(value) && !value.Any(char.IsDigit)
            ? Value(value).ToString(CultureInfo.InvariantCulture)
            : value;

        /// <summary>The value of digits ("2.5") or number words ("two thousand three hundred and five").</summary>
        static double Value(string number)
        {
            if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var digits))
                return digits;
            long total = 0, current = 0;
            foreach (var word in number.ToLowerInvariant().Split(new[] { ' ', '-', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (word == "hundred")
                    current = (current == 0 ? 1 : current) * 100;
                else if (word == "thousand")
                {
                    total += (current == 0 ? 1 : current) * 1000;
                    current = 0;
                }
                else if (Array.IndexOf(Units, word) is var unit and >= 0)
                    current += unit;
                else if (Array.IndexOf(Tens, word) is var ten and >= 2)
                    current += ten * 10;
            }
            return total + current;
        }

        /// <summary>A whole number below a million in words: 2305 is "two thousand three hundred five".</summary>
        static string Spell(long n)
        {
            if (n >= 1000)
                return Spell(n / 1000) + " thousand" + (n % 1000 > 0 ? " " + Spell(n % 1000) : "");
            if (n >= 100)
                return Units[n / 100] + " hundred" + (n % 100 > 0 ? " " + Spell(n % 100) : "");
            if (n >= 20)
                return Tens[n / 10] + (n % 10 > 0 ? "-" + Units[n % 10] : "");
            return Units[n];
        }

        sealed class VoiceInput
        {
            public string Transcription { get; set; }

            public bool PrintAsNumeral { get; set; }
        }

        /// <summary>One label as the app's OpenAILabel reads it.</summary>
        sealed class LabelData
        {
            public string TextAlignment { get; set; }

            public List<string> Textlines { get; set; } = new List<string>();

            public int Copies { get; set; } = 1;

            public int SerialIncrement { get; set; } = 1;

            public string SerialStart { get; set; }

            public string SerialEnd { get; set; }

            public double Length { get; set; }

            public int RepeatCount { get; set; }

            public bool IsWrap { get; set; }
        }
    }
}
