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
            List<Token> laTokens = Tokenize(tcSql);
            EmptyStringsAsNull(laTokens);
            Sysdate(laTokens);
            Minus(laTokens);
            QuotedUpperNames(laTokens);
            AliasFromSubqueries(laTokens);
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
            return taTokens.Count - 1;
        }

        // Oracle takes '' for NULL.
        private static void EmptyStringsAsNull(List<Token> taTokens)
        {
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
                        if (!llAliased) taTokens[lnClose].Text = ") sq_" + (++lnAlias);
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
