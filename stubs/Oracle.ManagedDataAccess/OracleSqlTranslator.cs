// Part of the Oracle stand-in: turns the Oracle SQL that src/ builds into PostgreSQL (orafce), for the forms src/ uses and no more.
using System;
using System.Collections.Generic;
using System.Text;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSqlTranslator
    {
        internal enum Kind { Space, Comment, String, Quoted, Bind, Word, Number, Punct }

        internal sealed class Token
        {
            public Kind Kind;
            public string Text;
            public Token(Kind kind, string text) { Kind = kind; Text = text; }
            public bool Is(string word) => (Kind == Kind.Word || Kind == Kind.Punct) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            public override string ToString() => Text;
        }

        // Words after which a closing parenthesis of a FROM subquery has no alias.
        private static readonly HashSet<string> maClauseWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "MINUS", "EXCEPT", "INTERSECT", "ON", "JOIN", "INNER", "LEFT", "RIGHT",
            "FULL", "CROSS", "NATURAL", "CONNECT", "START", "AND", "OR", "FETCH", "LIMIT", "OFFSET", "FOR", "WHEN", "THEN", "USING", "SET"
        };

        public static string Translate(string tcSql, bool tlBindByName, out List<string> taBinds)
        {
            List<Token> laTokens = Decode(Tokenize(tcSql));
            EmptyStringsAsNull(laTokens);
            Sysdate(laTokens);
            Minus(laTokens);
            QuotedUpperNames(laTokens);
            laTokens = OuterJoins(laTokens);
            AliasFromSubqueries(laTokens);
            laTokens = AnonymousBlock(laTokens);
            laTokens = Listagg(laTokens);
            MergeSetTargets(laTokens);
            NameFunction(laTokens);
            CastNumber(laTokens);
            LikeBackslash(laTokens);
            AsBeforeYearMonthAliases(laTokens);
            CastTextAsInteger(laTokens);
            Rownum(laTokens);
            ToDateMonthNames(laTokens);
            RrYearMasks(laTokens);
            AllTriggers(laTokens);
            taBinds = Binds(laTokens, tlBindByName);
            var loSql = new StringBuilder();
            foreach (Token loToken in laTokens) loSql.Append(loToken.Text);
            return loSql.ToString();
        }

        internal static List<Token> Tokenize(string tcSql)
        {
            var laTokens = new List<Token>();
            int i = 0, n = tcSql.Length;
            while (i < n)
            {
                char c = tcSql[i];
                int lnStart = i;
                if (char.IsWhiteSpace(c))
                {
                    while (i < n && char.IsWhiteSpace(tcSql[i])) i++;
                    laTokens.Add(new Token(Kind.Space, tcSql.Substring(lnStart, i - lnStart)));
                }
                else if (c == '-' && i + 1 < n && tcSql[i + 1] == '-')
                {
                    while (i < n && tcSql[i] != '\n') i++;
                    laTokens.Add(new Token(Kind.Comment, tcSql.Substring(lnStart, i - lnStart)));
                }
                else if (c == '/' && i + 1 < n && tcSql[i + 1] == '*')
                {
                    int lnEnd = tcSql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = lnEnd < 0 ? n : lnEnd + 2;
                    laTokens.Add(new Token(Kind.Comment, tcSql.Substring(lnStart, i - lnStart)));
                }
                else if (c == '\'' || c == '"')
                {
                    i++;
                    while (i < n)
                    {
                        if (tcSql[i] == c)
                        {
                            if (i + 1 < n && tcSql[i + 1] == c) { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    laTokens.Add(new Token(c == '\'' ? Kind.String : Kind.Quoted, tcSql.Substring(lnStart, i - lnStart)));
                }
                else if (c == ':' && i + 1 < n && (char.IsLetterOrDigit(tcSql[i + 1]) || tcSql[i + 1] == '_') && !(i > 0 && tcSql[i - 1] == ':'))
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(tcSql[i]) || tcSql[i] == '_' || tcSql[i] == '$' || tcSql[i] == '#')) i++;
                    laTokens.Add(new Token(Kind.Bind, tcSql.Substring(lnStart, i - lnStart)));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < n && (char.IsLetterOrDigit(tcSql[i]) || tcSql[i] == '_' || tcSql[i] == '$' || tcSql[i] == '#')) i++;
                    laTokens.Add(new Token(Kind.Word, tcSql.Substring(lnStart, i - lnStart)));
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(tcSql[i + 1])))
                {
                    while (i < n && (char.IsDigit(tcSql[i]) || tcSql[i] == '.')) i++;
                    laTokens.Add(new Token(Kind.Number, tcSql.Substring(lnStart, i - lnStart)));
                }
                else
                {
                    string lcTwo = i + 1 < n ? tcSql.Substring(i, 2) : string.Empty;
                    i += lcTwo == "||" || lcTwo == "<>" || lcTwo == "!=" || lcTwo == ">=" || lcTwo == "<=" || lcTwo == ":=" || lcTwo == "=>" ? 2 : 1;
                    laTokens.Add(new Token(Kind.Punct, tcSql.Substring(lnStart, i - lnStart)));
                }
            }
            return laTokens;
        }

        // The index of the next token that is not space or comment, or -1.
        internal static int Next(List<Token> taTokens, int tnFrom)
        {
            for (int i = tnFrom + 1; i < taTokens.Count; i++)
                if (taTokens[i].Kind != Kind.Space && taTokens[i].Kind != Kind.Comment) return i;
            return -1;
        }

        internal static int Previous(List<Token> taTokens, int tnFrom)
        {
            for (int i = tnFrom - 1; i >= 0; i--)
                if (taTokens[i].Kind != Kind.Space && taTokens[i].Kind != Kind.Comment) return i;
            return -1;
        }

        // The index of the parenthesis that closes the one at tnOpen.
        internal static int Closing(List<Token> taTokens, int tnOpen)
        {
            int lnDepth = 0;
            for (int i = tnOpen; i < taTokens.Count; i++)
            {
                if (taTokens[i].Is("(")) lnDepth++;
                else if (taTokens[i].Is(")") && --lnDepth == 0) return i;
            }
            // With no matching parenthesis the last token is returned, so a rewrite that uses it
            // spans to the end of the text, where Oracle would reject the statement.
            return taTokens.Count - 1;
        }

        // Oracle takes '' for NULL.
        private static void EmptyStringsAsNull(List<Token> taTokens)
        {
            // Only the literal '' becomes NULL: an empty string passed through a bind stays empty
            // in PostgreSQL, where Oracle would hold NULL. 'x' || '' becomes 'x' || NULL, which
            // PostgreSQL evaluates to NULL where Oracle gives 'x'.
            foreach (Token loToken in taTokens)
                if (loToken.Kind == Kind.String && loToken.Text == "''") { loToken.Kind = Kind.Word; loToken.Text = "NULL"; }
        }

        private static void Sysdate(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnNext = Next(taTokens, i);
                if (taTokens[i].Is("SYSDATE") && !(lnNext >= 0 && taTokens[lnNext].Is("("))) taTokens[i].Text = "oracle.sysdate()";
            }
        }

        private static void Minus(List<Token> taTokens)
        {
            foreach (Token loToken in taTokens)
                if (loToken.Is("MINUS")) loToken.Text = "EXCEPT";
        }

        // A quoted upper-case name is the unquoted name in Oracle: PostgreSQL keeps unquoted names in lower case.
        private static void QuotedUpperNames(List<Token> taTokens)
        {
            foreach (Token loToken in taTokens)
                if (loToken.Kind == Kind.Quoted && loToken.Text == loToken.Text.ToUpperInvariant() && loToken.Text.Trim('"').Length > 0
                    && !loToken.Text.Trim('"').Contains(' ') && char.IsLetter(loToken.Text[1]))
                    loToken.Text = loToken.Text.ToLowerInvariant();
        }

        // PostgreSQL 15 wants an alias on every subquery in FROM.
        private static void AliasFromSubqueries(List<Token> taTokens)
        {
            int lnAlias = 0;
            var laClause = new Stack<string>();
            string lcClause = string.Empty;
            for (int i = 0; i < taTokens.Count; i++)
            {
                Token loToken = taTokens[i];
                if (loToken.Kind != Kind.Word && loToken.Kind != Kind.Punct) continue;
                if (loToken.Is("("))
                {
                    int lnPrevious = Previous(taTokens, i), lnNext = Next(taTokens, i);
                    bool llFromItem = lnPrevious >= 0 && lnNext >= 0 && (taTokens[lnNext].Is("SELECT") || taTokens[lnNext].Is("WITH"))
                        && (taTokens[lnPrevious].Is("FROM") || taTokens[lnPrevious].Is("JOIN") || (taTokens[lnPrevious].Is(",") && lcClause == "FROM"));
                    if (llFromItem)
                    {
                        int lnClose = Closing(taTokens, i), lnAfter = Next(taTokens, lnClose);
                        bool llAliased = lnAfter >= 0 && (taTokens[lnAfter].Kind == Kind.Quoted
                            || (taTokens[lnAfter].Kind == Kind.Word && !maClauseWords.Contains(taTokens[lnAfter].Text)));
                        if (!llAliased) taTokens[lnClose].Text = ") sq_" + (++lnAlias) + " ";
                    }
                    laClause.Push(lcClause);
                    lcClause = string.Empty;
                }
                else if (loToken.Is(")"))
                    lcClause = laClause.Count > 0 ? laClause.Pop() : string.Empty;
                else if (loToken.Kind == Kind.Word && (loToken.Is("SELECT") || loToken.Is("FROM") || loToken.Is("WHERE") || loToken.Is("GROUP")
                    || loToken.Is("ORDER") || loToken.Is("HAVING") || loToken.Is("SET") || loToken.Is("VALUES") || loToken.Is("ON")))
                    lcClause = loToken.Text.ToUpperInvariant();
            }
        }

        // Oracle's (+) outer joins: FROM a, b WHERE a.x = b.y(+) becomes FROM a LEFT JOIN b ON (a.x = b.y), one query block at a time.
        private static List<Token> OuterJoins(List<Token> taTokens)
        {
            for (int lnGuard = 0; lnGuard < 100; lnGuard++)
            {
                int lnMarker = -1;
                for (int i = 0; i < taTokens.Count && lnMarker < 0; i++)
                    if (IsOuterMarker(taTokens, i)) lnMarker = i;
                if (lnMarker < 0) return taTokens;
                // The query block holding the marker: the nearest SELECT before it at the same depth.
                int lnDepth = 0, lnSelect = -1;
                for (int i = lnMarker - 1; i >= 0; i--)
                {
                    if (taTokens[i].Is(")")) lnDepth++;
                    else if (taTokens[i].Is("(")) { if (lnDepth == 0) break; lnDepth--; }
                    else if (lnDepth == 0 && taTokens[i].Is("SELECT")) { lnSelect = i; break; }
                }
                if (lnSelect < 0 || !RewriteOuterJoins(taTokens, lnSelect, out List<Token> laRewritten))
                {
                    // Not a form this stand-in turns into joins: drop the marker.
                    int lnClose = Closing(taTokens, lnMarker);
                    // With its marker gone, the condition stays in WHERE and acts as an inner
                    // join, so rows of the other table with no match drop out where Oracle keeps
                    // them with nulls.
                    taTokens.RemoveRange(lnMarker, lnClose - lnMarker + 1);
                    continue;
                }
                taTokens = laRewritten;
            }
            return taTokens;
        }

        private static bool IsOuterMarker(List<Token> taTokens, int i)
        {
            if (!taTokens[i].Is("(")) return false;
            int lnPlus = Next(taTokens, i);
            if (lnPlus < 0 || !taTokens[lnPlus].Is("+")) return false;
            int lnClose = Next(taTokens, lnPlus);
            return lnClose >= 0 && taTokens[lnClose].Is(")");
        }

        private static bool RewriteOuterJoins(List<Token> taTokens, int tnSelect, out List<Token> taResult)
        {
            taResult = null;
            int lnFrom = -1, lnWhere = -1, lnEnd = taTokens.Count, lnDepth = 0;
            for (int i = tnSelect + 1; i < taTokens.Count; i++)
            {
                if (taTokens[i].Is("(")) lnDepth++;
                else if (taTokens[i].Is(")")) { if (lnDepth == 0) { lnEnd = i; break; } lnDepth--; }
                else if (lnDepth == 0 && taTokens[i].Kind == Kind.Word)
                {
                    string lcWord = taTokens[i].Text.ToUpperInvariant();
                    if (lcWord == "FROM" && lnFrom < 0) lnFrom = i;
                    else if (lcWord == "WHERE" && lnWhere < 0) lnWhere = i;
                    else if (lnWhere >= 0 && (lcWord == "GROUP" || lcWord == "ORDER" || lcWord == "HAVING" || lcWord == "UNION" || lcWord == "EXCEPT"
                        || lcWord == "INTERSECT" || lcWord == "CONNECT" || lcWord == "START")) { lnEnd = i; break; }
                    else if (lnFrom >= 0 && lnWhere < 0 && (lcWord == "JOIN" || lcWord == "GROUP" || lcWord == "ORDER" || lcWord == "UNION")) return false;
                }
            }
            if (lnFrom < 0 || lnWhere < 0) return false;
            // FROM items and their aliases.
            var laItems = Split(taTokens, lnFrom + 1, lnWhere, ",");
            var laAliases = new List<string>();
            foreach (var laItem in laItems)
            {
                var laWords = laItem.FindAll(t => t.Kind != Kind.Space && t.Kind != Kind.Comment);
                if (laWords.Count == 0) return false;
                laAliases.Add(laWords[laWords.Count - 1].Text.Trim('"').ToUpperInvariant());
            }
            // WHERE conjuncts: those with (+) go to the ON clause of the table they mark.
            var laConjuncts = Split(taTokens, lnWhere + 1, lnEnd, "AND");
            var laOn = new Dictionary<string, List<string>>();
            var laKept = new List<string>();
            foreach (var laConjunct in laConjuncts)
            {
                string lcOptional = null;
                for (int i = 0; i < laConjunct.Count; i++)
                {
                    if (!IsOuterMarker(laConjunct, i)) continue;
                    int lnColumn = Previous(laConjunct, i), lnDot = Previous(laConjunct, lnColumn), lnAlias = Previous(laConjunct, lnDot);
                    if (lnDot < 0 || !laConjunct[lnDot].Is(".") || lnAlias < 0) return false;
                    lcOptional = laConjunct[lnAlias].Text.Trim('"').ToUpperInvariant();
                    int lnClose = Closing(laConjunct, i);
                    laConjunct.RemoveRange(i, lnClose - i + 1);
                    i--;
                }
                string lcText = Join(laConjunct).Trim();
                if (lcOptional == null) { laKept.Add(lcText); continue; }
                if (!laAliases.Contains(lcOptional)) return false;
                if (!laOn.ContainsKey(lcOptional)) laOn[lcOptional] = new List<string>();
                laOn[lcOptional].Add(lcText);
            }
            var loFrom = new StringBuilder(" ");
            bool llFirst = true;
            for (int i = 0; i < laItems.Count; i++)
            {
                if (laOn.ContainsKey(laAliases[i])) continue;
                loFrom.Append(llFirst ? string.Empty : " CROSS JOIN ").Append(Join(laItems[i]).Trim());
                llFirst = false;
            }
            for (int i = 0; i < laItems.Count; i++)
                if (laOn.ContainsKey(laAliases[i]))
                    loFrom.Append(" LEFT JOIN ").Append(Join(laItems[i]).Trim()).Append(" ON (").Append(string.Join(" AND ", laOn[laAliases[i]])).Append(")");
            loFrom.Append(" WHERE ").Append(laKept.Count == 0 ? "1=1" : string.Join(" AND ", laKept)).Append(" ");
            taResult = new List<Token>(taTokens.GetRange(0, lnFrom + 1));
            taResult.AddRange(Tokenize(loFrom.ToString()));
            taResult.AddRange(taTokens.GetRange(lnEnd, taTokens.Count - lnEnd));
            return true;
        }

        // Splits tokens [tnStart, tnEnd) at a separator at depth 0; the AND of BETWEEN x AND y does not split.
        private static List<List<Token>> Split(List<Token> taTokens, int tnStart, int tnEnd, string tcSeparator)
        {
            var laParts = new List<List<Token>> { new List<Token>() };
            int lnDepth = 0;
            bool llBetween = false;
            for (int i = tnStart; i < tnEnd; i++)
            {
                Token loToken = taTokens[i];
                if (loToken.Is("(")) lnDepth++;
                else if (loToken.Is(")")) lnDepth--;
                else if (lnDepth == 0 && loToken.Is("BETWEEN")) llBetween = true;
                else if (lnDepth == 0 && loToken.Is(tcSeparator))
                {
                    if (llBetween && tcSeparator == "AND") llBetween = false;
                    else { laParts.Add(new List<Token>()); continue; }
                }
                laParts[laParts.Count - 1].Add(new Token(loToken.Kind, loToken.Text));
            }
            return laParts;
        }

        private static string Join(List<Token> taTokens)
        {
            var loText = new StringBuilder();
            foreach (Token loToken in taTokens) loText.Append(loToken.Text);
            return loText.ToString();
        }

        // An anonymous PL/SQL block that OPENs cursors FOR selects and hands them to binds: the select of each bind, in text order.
        internal static List<KeyValuePair<string, string>> CursorBlock(string tcSql)
        {
            List<Token> laTokens = Tokenize(tcSql);
            int lnFirst = Next(laTokens, -1);
            if (lnFirst < 0 || !(laTokens[lnFirst].Is("DECLARE") || laTokens[lnFirst].Is("BEGIN"))) return null;
            var laCursors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var laBinds = new List<KeyValuePair<string, string>>();
            foreach (List<Token> laStatement in Split(laTokens, 0, laTokens.Count, ";"))
            {
                var laWords = laStatement.FindAll(t => t.Kind != Kind.Space && t.Kind != Kind.Comment);
                while (laWords.Count > 0 && (laWords[0].Is("DECLARE") || laWords[0].Is("BEGIN"))) laWords.RemoveAt(0);
                if (laWords.Count > 3 && laWords[0].Is("OPEN") && laWords[2].Is("FOR"))
                {
                    string lcSelect = Join(laStatement.GetRange(laStatement.IndexOf(laWords[2]) + 1, laStatement.Count - laStatement.IndexOf(laWords[2]) - 1));
                    if (laWords[1].Kind == Kind.Bind) laBinds.Add(new KeyValuePair<string, string>(laWords[1].Text, lcSelect));
                    else laCursors[laWords[1].Text] = lcSelect;
                }
                else if (laWords.Count == 3 && laWords[0].Kind == Kind.Bind && laWords[1].Is(":=") && laCursors.ContainsKey(laWords[2].Text))
                    laBinds.Add(new KeyValuePair<string, string>(laWords[0].Text, laCursors[laWords[2].Text]));
            }
            return laBinds.Count == 0 ? null : laBinds;
        }

        // DECODE(e, s1, r1, ..., default) becomes a CASE: it matches NULL to NULL as Oracle does, and mixes number types, which orafce's decode does not.
        private static List<Token> Decode(List<Token> taTokens)
        {
            for (int i = taTokens.Count - 1; i >= 0; i--)
            {
                int lnOpen = Next(taTokens, i);
                if (!taTokens[i].Is("DECODE") || lnOpen < 0 || !taTokens[lnOpen].Is("(")) continue;
                int lnClose = Closing(taTokens, lnOpen);
                List<List<Token>> laArgs = Split(taTokens, lnOpen + 1, lnClose, ",");
                var loCase = new StringBuilder("CASE");
                string lcExpression = Join(laArgs[0]);
                for (int lnArg = 1; lnArg + 1 < laArgs.Count; lnArg += 2)
                    loCase.Append(" WHEN (").Append(lcExpression).Append(") IS NOT DISTINCT FROM (").Append(Join(laArgs[lnArg])).Append(") THEN ").Append(Join(laArgs[lnArg + 1]));
                if (laArgs.Count % 2 == 0) loCase.Append(" ELSE ").Append(Join(laArgs[laArgs.Count - 1]));
                loCase.Append(" END");
                taTokens.RemoveRange(i, lnClose - i + 1);
                taTokens.InsertRange(i, Tokenize(loCase.ToString()));
            }
            return taTokens;
        }

        // An anonymous block around one statement, begin <statement>; end; runs as the statement.
        private static List<Token> AnonymousBlock(List<Token> taTokens)
        {
            int lnBegin = Next(taTokens, -1), lnLast = Previous(taTokens, taTokens.Count);
            if (lnBegin < 0 || !taTokens[lnBegin].Is("BEGIN")) return taTokens;
            if (taTokens[lnLast].Is(";")) lnLast = Previous(taTokens, lnLast);
            if (lnLast < 0 || !taTokens[lnLast].Is("END")) return taTokens;
            int lnEnd = Previous(taTokens, lnLast);
            if (lnEnd >= 0 && taTokens[lnEnd].Is(";")) lnEnd--;
            // Only the BEGIN and END are cut away: a block with several statements or an EXCEPTION
            // section comes out as its inner text, not as one PL/SQL unit as Oracle runs it.
            return taTokens.GetRange(lnBegin + 1, lnEnd - lnBegin);
        }

        // LISTAGG(x, sep) WITHIN GROUP (ORDER BY ...) becomes string_agg((x)::text, sep ORDER BY ...).
        private static List<Token> Listagg(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnOpen = Next(taTokens, i);
                if (!taTokens[i].Is("LISTAGG") || lnOpen < 0 || !taTokens[lnOpen].Is("(")) continue;
                int lnClose = Closing(taTokens, lnOpen), lnWithin = Next(taTokens, lnClose);
                int lnGroup = lnWithin < 0 ? -1 : Next(taTokens, lnWithin), lnOrder = lnGroup < 0 ? -1 : Next(taTokens, lnGroup);
                if (lnOrder < 0 || !taTokens[lnWithin].Is("WITHIN") || !taTokens[lnGroup].Is("GROUP") || !taTokens[lnOrder].Is("(")) continue;
                int lnOrderClose = Closing(taTokens, lnOrder), lnComma = -1, lnDepth = 0;
                for (int j = lnOpen + 1; j < lnClose; j++)
                {
                    if (taTokens[j].Is("(")) lnDepth++;
                    else if (taTokens[j].Is(")")) lnDepth--;
                    else if (lnDepth == 0 && taTokens[j].Is(",")) lnComma = j;
                }
                int lnExprEnd = lnComma < 0 ? lnClose : lnComma;
                // Oracle's LISTAGG raises an error once the result passes the VARCHAR2 limit,
                // while string_agg returns text of any length.
                string lcText = "string_agg((" + Join(taTokens.GetRange(lnOpen + 1, lnExprEnd - lnOpen - 1)) + ")::text, "
                    + (lnComma < 0 ? "''" : Join(taTokens.GetRange(lnComma + 1, lnClose - lnComma - 1))) + " "
                    + Join(taTokens.GetRange(lnOrder + 1, lnOrderClose - lnOrder - 1)) + ")";
                taTokens.RemoveRange(i, lnOrderClose - i + 1);
                taTokens.InsertRange(i, Tokenize(lcText));
            }
            return taTokens;
        }

        // MERGE ... UPDATE SET t.col = ...: PostgreSQL takes the target column without its table.
        private static void MergeSetTargets(List<Token> taTokens)
        {
            int lnMerge = Next(taTokens, -1);
            if (lnMerge < 0 || !taTokens[lnMerge].Is("MERGE")) return;
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnSet = Next(taTokens, i);
                if (!taTokens[i].Is("UPDATE") || lnSet < 0 || !taTokens[lnSet].Is("SET")) continue;
                int lnDepth = 0;
                for (int j = lnSet; j < taTokens.Count; j++)
                {
                    if (taTokens[j].Is("(")) lnDepth++;
                    else if (taTokens[j].Is(")")) lnDepth--;
                    else if (lnDepth == 0 && (taTokens[j].Is("WHEN") || taTokens[j].Is("WHERE") || taTokens[j].Is("DELETE"))) break;
                    else if (lnDepth == 0 && (taTokens[j].Is("SET") || taTokens[j].Is(",")))
                    {
                        int lnTable = Next(taTokens, j), lnDot = lnTable < 0 ? -1 : Next(taTokens, lnTable), lnColumn = lnDot < 0 ? -1 : Next(taTokens, lnDot);
                        int lnEquals = lnColumn < 0 ? -1 : Next(taTokens, lnColumn);
                        if (lnEquals >= 0 && taTokens[lnTable].Kind == Kind.Word && taTokens[lnDot].Is(".") && taTokens[lnEquals].Is("="))
                        {
                            taTokens[lnTable].Text = string.Empty;
                            taTokens[lnDot].Text = string.Empty;
                        }
                    }
                }
            }
        }

        // name(x) is a cast to the type name in PostgreSQL: the call goes to the database function public.name.
        private static void NameFunction(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnPrevious = Previous(taTokens, i), lnNext = Next(taTokens, i);
                if (taTokens[i].Kind == Kind.Word && taTokens[i].Is("NAME") && lnNext >= 0 && taTokens[lnNext].Is("(")
                    && !(lnPrevious >= 0 && taTokens[lnPrevious].Is(".")))
                    taTokens[i].Text = "public.name";
            }
        }

        // CAST(x AS NUMBER(p,s)): NUMBER is numeric.
        private static void CastNumber(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnPrevious = Previous(taTokens, i), lnNext = Next(taTokens, i);
                if (taTokens[i].Kind == Kind.Word && taTokens[i].Is("NUMBER") && lnPrevious >= 0 && taTokens[lnPrevious].Is("AS")
                    && lnNext >= 0 && (taTokens[lnNext].Is("(") || taTokens[lnNext].Is(")")))
                    taTokens[i].Text = "numeric";
            }
        }

        // A backslash in a LIKE pattern is a plain character in Oracle (no ESCAPE clause), an escape in PostgreSQL.
        private static void LikeBackslash(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnPattern = Next(taTokens, i), lnAfter = lnPattern < 0 ? -1 : Next(taTokens, lnPattern);
                if (taTokens[i].Is("LIKE") && lnPattern >= 0 && taTokens[lnPattern].Kind == Kind.String && taTokens[lnPattern].Text.Contains("\\")
                    && !(lnAfter >= 0 && taTokens[lnAfter].Is("ESCAPE")))
                    taTokens[lnPattern].Text += " ESCAPE ''";
            }
        }

        // Oracle takes YEAR and MONTH as bare column aliases ("yearmth Month"); PostgreSQL only after AS.
        private static void AsBeforeYearMonthAliases(List<Token> taTokens)
        {
            var laNotAfter = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "SELECT", "DISTINCT", "AS", "BY", "AND", "OR", "WHERE", "ON", "WHEN", "THEN", "ELSE", "NOT", "FROM", "SET", "ALL" };
            for (int i = 0; i < taTokens.Count; i++)
            {
                if (!taTokens[i].Is("YEAR") && !taTokens[i].Is("MONTH")) continue;
                int lnPrevious = Previous(taTokens, i);
                if (lnPrevious >= 0 && (taTokens[lnPrevious].Is(")") || (taTokens[lnPrevious].Kind == Kind.Word && !laNotAfter.Contains(taTokens[lnPrevious].Text))))
                    taTokens[i].Text = "AS " + taTokens[i].Text;
            }
        }

        // Oracle's CAST(text AS INTEGER) takes a decimal text ('2024.01') and rounds; PostgreSQL goes through numeric for that.
        private static void CastTextAsInteger(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnOpen = Next(taTokens, i);
                if (!taTokens[i].Is("CAST") || lnOpen < 0 || !taTokens[lnOpen].Is("(")) continue;
                int lnClose = Closing(taTokens, lnOpen), lnType = Previous(taTokens, lnClose), lnAs = Previous(taTokens, lnType);
                if (!taTokens[lnType].Is("INTEGER") || !taTokens[lnAs].Is("AS")) continue;
                taTokens[lnType].Text = "numeric";
                taTokens[lnClose].Text = ")::integer";
            }
        }

        // ROWNUM in a select list numbers the rows as they come: row_number() over ().
        private static void Rownum(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnPrevious = Previous(taTokens, i);
                // Every ROWNUM is rewritten, also in WHERE ROWNUM <= n, where PostgreSQL rejects a
                // window function while Oracle limits the rows. With ORDER BY, Oracle numbers the
                // rows before sorting, whereas row_number() over () fixes no order.
                if (taTokens[i].Is("ROWNUM") && !(lnPrevious >= 0 && taTokens[lnPrevious].Is("."))) taTokens[i].Text = "row_number() over ()";
            }
        }

        // Oracle's TO_DATE reads a month name where the mask says MM (it tries MON next): TO_DATE('01-Jan-2026','DD-MM-YYYY').
        private static void ToDateMonthNames(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                if (!taTokens[i].Is("TO_DATE")) continue;
                int lnOpen = Next(taTokens, i), lnValue = lnOpen < 0 ? -1 : Next(taTokens, lnOpen);
                int lnComma = lnValue < 0 ? -1 : Next(taTokens, lnValue), lnMask = lnComma < 0 ? -1 : Next(taTokens, lnComma);
                if (lnMask < 0 || !taTokens[lnOpen].Is("(") || taTokens[lnValue].Kind != Kind.String || !taTokens[lnComma].Is(",")
                    || taTokens[lnMask].Kind != Kind.String) continue;
                string lcMask = taTokens[lnMask].Text.ToUpperInvariant();
                bool llMonthName = false;
                foreach (char c in taTokens[lnValue].Text) llMonthName |= char.IsLetter(c);
                // Only a literal value is checked: a bind or column holding a month name still
                // meets an MM mask in PostgreSQL, which rejects it where Oracle accepts it. The
                // mask comes back upper-cased, so 'dd-mm-yyyy' becomes 'DD-MON-YYYY'.
                if (llMonthName && lcMask.Contains("MM") && !lcMask.Contains("MON")) taTokens[lnMask].Text = lcMask.Replace("MM", "MON");
            }
        }

        // TO_DATE(x, '...RR...'): PostgreSQL has no RR; its YY also takes a two-digit year to the nearest century (00-69 -> 20xx, Oracle's RR 00-49).
        private static void RrYearMasks(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnOpen = Next(taTokens, i);
                if (!taTokens[i].Is("TO_DATE") || lnOpen < 0 || !taTokens[lnOpen].Is("(")) continue;
                int lnDepth = 0;
                bool llMask = false;
                for (int j = lnOpen + 1; j < Closing(taTokens, lnOpen); j++)
                {
                    if (taTokens[j].Is("(")) lnDepth++;
                    else if (taTokens[j].Is(")")) lnDepth--;
                    else if (lnDepth == 0 && taTokens[j].Is(",")) llMask = true;
                    else if (lnDepth == 0 && llMask && taTokens[j].Kind == Kind.String) taTokens[j].Text = taTokens[j].Text.Replace("RR", "YY").Replace("rr", "yy");
                }
            }
        }

        // ALTER TABLE t ENABLE|DISABLE ALL TRIGGERS -> ENABLE|DISABLE TRIGGER USER (PostgreSQL's ALL would take the system triggers too).
        private static void AllTriggers(List<Token> taTokens)
        {
            for (int i = 0; i < taTokens.Count; i++)
            {
                int lnAll = Next(taTokens, i), lnTriggers = lnAll < 0 ? -1 : Next(taTokens, lnAll);
                if ((taTokens[i].Is("ENABLE") || taTokens[i].Is("DISABLE")) && lnTriggers >= 0 && taTokens[lnAll].Is("ALL") && taTokens[lnTriggers].Is("TRIGGERS"))
                {
                    taTokens[lnAll].Text = "TRIGGER";
                    taTokens[lnTriggers].Text = "USER";
                }
            }
        }

        // :name binds become $n: by name, one number a name; by position, one number an occurrence.
        private static List<string> Binds(List<Token> taTokens, bool tlBindByName)
        {
            var laBinds = new List<string>();
            foreach (Token loToken in taTokens)
            {
                if (loToken.Kind != Kind.Bind) continue;
                string lcName = loToken.Text.Substring(1).ToUpperInvariant();
                int lnIndex = tlBindByName ? laBinds.IndexOf(lcName) : -1;
                if (lnIndex < 0) { laBinds.Add(lcName); lnIndex = laBinds.Count - 1; }
                loToken.Text = "$" + (lnIndex + 1);
            }
            return laBinds;
        }
    }
}
