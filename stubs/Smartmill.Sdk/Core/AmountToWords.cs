// Stand-in du SDK de l'éditeur (Smartmill.Sdk) : seuls les membres que le client appelle.
using System.Text;

namespace Smartmill.Sdk.Core.Util;

/// <summary>Montant en toutes lettres, en français (orthographe traditionnelle : « vingt et un »,
/// « quatre-vingts », « deux cents », « mille » invariable).</summary>
public static class AmountToWords
{
    private static readonly string[] Units =
    [
        "zéro", "un", "deux", "trois", "quatre", "cinq", "six", "sept", "huit", "neuf", "dix",
        "onze", "douze", "treize", "quatorze", "quinze", "seize", "dix-sept", "dix-huit", "dix-neuf"
    ];

    private static readonly string[] Tens = ["", "", "vingt", "trente", "quarante", "cinquante", "soixante"];

    /// <summary>1 234,50 → « mille deux cent trente-quatre {unité} et cinquante centimes ». Le montant est
    /// arrondi au centime ; les centimes nuls ne sont pas écrits ; l'unité est au pluriel à partir de deux.</summary>
    public static string ToWords(decimal amount, string unit, string unitPlural, string cent, string centPlural)
    {
        var rounded = Math.Round(Math.Abs(amount), 2, MidpointRounding.AwayFromZero);
        var whole = decimal.Truncate(rounded);
        var cents = (int)((rounded - whole) * 100);

        var text = new StringBuilder();
        if (amount < 0 && rounded > 0)
            text.Append("moins ");
        text.Append(Number(whole));
        // « un million de dirhams » : « de » après un million ou un milliard ronds.
        if (whole >= 1_000_000 && whole % 1_000_000 == 0)
            text.Append(" de");
        text.Append(' ').Append(whole >= 2 ? unitPlural : unit);
        if (cents > 0)
            text.Append(" et ").Append(Number(cents)).Append(' ').Append(cents >= 2 ? centPlural : cent);
        return text.ToString();
    }

    /// <summary>Un entier positif en lettres.</summary>
    private static string Number(decimal value)
    {
        if (value == 0) return Units[0];

        var parts = new List<string>();
        (decimal Size, string One, string Many)[] scales =
        [
            (1_000_000_000_000m, "billion", "billions"),
            (1_000_000_000m, "milliard", "milliards"),
            (1_000_000m, "million", "millions"),
        ];
        foreach (var (size, one, many) in scales)
        {
            var count = decimal.Truncate(value / size);
            value -= count * size;
            if (count == 0) continue;
            // Les noms « million », « milliard » prennent la marque du pluriel, et « cents »/« vingts » la gardent devant eux.
            parts.Add(count == 1 ? "un " + one : Number(count) + " " + many);
        }

        var thousands = (int)(value / 1000);
        var rest = (int)(value % 1000);
        if (thousands > 0)
            // « mille » est invariable, sans « un » devant, et « cent »/« vingt » ne s'accordent pas devant lui.
            parts.Add(thousands == 1 ? "mille" : BelowThousand(thousands, final: false) + " mille");
        if (rest > 0)
            parts.Add(BelowThousand(rest, final: true));
        return string.Join(' ', parts);
    }

    /// <summary>1 à 999 ; <paramref name="final"/> : rien ne suit, « cents » et « quatre-vingts » s'accordent.</summary>
    private static string BelowThousand(int value, bool final)
    {
        var hundreds = value / 100;
        var rest = value % 100;
        var text = hundreds switch
        {
            0 => string.Empty,
            1 => "cent",
            _ => Units[hundreds] + (rest == 0 && final ? " cents" : " cent"),
        };
        if (rest > 0)
            text = (text.Length > 0 ? text + " " : string.Empty) + BelowHundred(rest, final);
        return text;
    }

    private static string BelowHundred(int value, bool final)
    {
        if (value < 20) return Units[value];
        if (value < 70)
        {
            var ten = Tens[value / 10];
            var unit = value % 10;
            return unit switch
            {
                0 => ten,
                1 => ten + " et un",
                _ => ten + "-" + Units[unit],
            };
        }
        if (value < 80)
            // 70 à 79 : soixante-dix, soixante et onze, soixante-douze…
            return value == 71 ? "soixante et onze" : "soixante-" + Units[value - 60];
        // 80 à 99 : quatre-vingts, quatre-vingt-un, quatre-vingt-dix…
        return value == 80 ? (final ? "quatre-vingts" : "quatre-vingt") : "quatre-vingt-" + Units[value - 80];
    }
}
