/*
 * Builds a new Condition from a template such as "LEFT&PCRIGHT". The template is split at '/' and
 * '&', each token is replaced with code text taken from the left, right or target condition, and
 * the pieces are rejoined. Tokens match case-insensitively against tokenHandlers, and any unknown
 * token falls back to the full target code. The joined string is parsed as a postcoordinated code
 * set. On a parse error, the unchanged codeTo is returned.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Engine;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using System;
using System.Collections.Generic;
using System.Text;

namespace DorisRuleEngine.Utils;

public class CodeToProcessor
{
    public delegate string CodeToHandler(
        Condition left,
        Condition right,
        Condition codeTo);

    /// <summary>
    /// Maps each upper-case token to the code text it produces. The STEM variants use GetCode
    /// instead of GetFullCode, and the PC variants keep only the part after the first '&amp;'.
    /// </summary>
    private static readonly Dictionary<string, CodeToHandler> tokenHandlers =
        new Dictionary<string, CodeToHandler>
        {
            { "LEFT", HandleLeft },
            { "RIGHT", HandleRight },
            { "CODETO", HandleCodeTo },
            { "STEMRIGHT", HandleStemRight },
            { "STEMLEFT", HandleStemLeft },
            { "PCLEFT", HandlePcLeft },
            { "PCRIGHT", HandlePcRight }
        };


    public static Condition ProcessTokens(
        EngineSupport engineSupport,
        Condition left,
        Condition right,
        Condition codeTo,
        string input)
    {
        List<string> tokens = new List<string>();
        List<char> operators = new List<char>();
        int start = 0;

        // Tokenize input
        for (int i = 0; i < input.Length; i++)
        {
            // For example, "LEFT / PCRIGHT" gives the tokens "LEFT" and "PCRIGHT" and the
            // operators ['/']. operators[i-1] is the separator that came before token i.
            if (input[i] == '/' || input[i] == '&')
            {
                tokens.Add(input.Substring(start, i - start).Trim());
                operators.Add(input[i]);
                start = i + 1;
            }
        }
        // The final token is added after the loop, so an empty input yields one empty token, which
        // takes the default codeTo branch.
        tokens.Add(input.Substring(start).Trim());

        // Process tokens
        List<string> processedTokens = new List<string>();
        foreach (string token in tokens)
        {
            string upperToken = token.ToUpper();
            if (tokenHandlers.TryGetValue(upperToken, out CodeToHandler? handler))
            {
                processedTokens.Add(handler(left, right, codeTo));
            }
            else
            {
                processedTokens.Add(codeTo.GetFullCode()); // takes the CodeTo by default
            }
        }

        // Reconstruct and compute
        StringBuilder computedResult = new StringBuilder();
        for (int i = 0; i < processedTokens.Count; i++)
        {
            // Empty pieces are dropped together with their separator, and no separator is written
            // before the first kept piece. For example, with "LEFT&PCRIGHT", if PCRIGHT yields ""
            // the result is just the left code, with no trailing '&'.
            if (processedTokens[i] != "")
            {

                if (i > 0 && computedResult.Length > 0)
                    computedResult.Append(operators[i - 1]);
                computedResult.Append(processedTokens[i]);
            }
        }

        string computedString = computedResult.ToString();
        PostcoordinationCodeSetResult codeSet = PostcoordinationCodeSet.CreateFromCode(engineSupport.Classification.Ontology, computedString, true);
        // On a parse error the original target condition is returned, so callers always get a
        // usable Condition.
        if (codeSet.Error)
        {
            return codeTo;
        }

        Condition result = new Condition(codeSet.PCCS);

        return result;
    }

    private static string HandleLeft(Condition left, Condition right, Condition codeTo)
    {
        return left.GetFullCode();
    }

    private static string HandleRight(Condition left, Condition right, Condition codeTo)
    {
        return right.GetFullCode();
    }

    private static string HandleCodeTo(Condition left, Condition right, Condition codeTo)
    {
        return codeTo.GetFullCode();
    }

    private static string HandleStemLeft(Condition left, Condition right, Condition codeTo)
    {
        return left.GetCode();
    }

    private static string HandleStemRight(Condition left, Condition right, Condition codeTo)
    {
        return right.GetCode();
    }

    private static string HandlePcLeft(Condition left, Condition right, Condition codeTo)
    {
        return ExtractAfterFirstAmpersand(left.GetFullCode());
    }

    private static string HandlePcRight(Condition left, Condition right, Condition codeTo)
    {
        return ExtractAfterFirstAmpersand(right.GetFullCode());
    }

    /// <summary>
    /// Returns the text between the first '&amp;' and the next '/', or to the end of the string
    /// when no '/' follows. For example, "A&amp;B/C" gives "B" and "A&amp;B&amp;C" gives "B&amp;C".
    /// It returns "" when there is no '&amp;' or when a '/' comes before it, as in "A/B&amp;C".
    /// </summary>
    public static string ExtractAfterFirstAmpersand(string input)
    {
        int firstDivider = input.IndexOf('/');
        int firstAmpersand = input.IndexOf('&');

        if (firstAmpersand == -1)
            return "";
        else if (firstDivider != -1 && firstDivider < firstAmpersand)
            return "";
        else
        {
            int firstDividerAfterAmpersand = input.IndexOf('/', firstAmpersand + 1);

            if (firstDividerAfterAmpersand == -1)
                return input.Substring(firstAmpersand + 1);
            else
                return input.Substring(firstAmpersand + 1, firstDividerAfterAmpersand - firstAmpersand - 1);
        }
    }

}
