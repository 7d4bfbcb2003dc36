/*
 * Turns a text condition made of rule names, and/or (or &&/||), parentheses and ! into a tree of
 * BooleanExpressionNode objects and evaluates it against caller-supplied rule delegates. Parse
 * runs a two-stack shunting-yard pass: rule names become leaf nodes on the node stack, and
 * operators wait on the operator stack until an operator of equal or lower precedence or a closing
 * parenthesis forces them into a binary node. The root's Evaluate then walks the tree, calling
 * rule delegates only as far as short-circuiting requires.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace LannoBex.Common.Business
{
    public class BooleanExpressionNode
    {
        public Func<bool> Rule { get; set; }
        public BooleanExpressionNode Left { get; set; }
        public BooleanExpressionNode Right { get; set; }
        public string Operator { get; set; }
        public bool IsNegation { get; set; }

        /// <summary>
        /// A node with a Rule is a leaf and ignores Left, Right and Operator; otherwise the left
        /// subtree is evaluated first, and the right one only when the left result does not already
        /// decide the outcome.
        /// </summary>
        public bool Evaluate()
        {
            if (Rule != null)
            {
                return IsNegation ? !Rule() : Rule();
            }

            bool leftResult = Left.Evaluate();

            if (Operator.ToLowerEng().HasEquals(new string[] { "and", "&&" }) && !leftResult) return false;

            if (Operator.ToLowerEng().HasEquals(new string[] { "or", "||" }) && leftResult) return true;


            bool rightResult = Right.Evaluate();

            // Any operator that is not an and spelling falls through to or here, so only and/&&
            // get conjunction.
            return Operator.ToLowerEng().HasEquals(new string[] { "and", "&&" }) ? leftResult && rightResult : leftResult || rightResult;
        }
    }

    public class ConditionEngineExpressionParserBusiness
    {



        /// <summary>
        /// Rule delegates keyed by name; Parse looks up each name after the expression has gone
        /// through ToLowerEng, so keys must match that form to be found.
        /// </summary>
        private readonly Dictionary<string, Func<bool>> rules;

        public ConditionEngineExpressionParserBusiness(Dictionary<string, Func<bool>> rules)
        {
            this.rules = rules;
        }

        public BooleanExpressionNode Parse(string expression)
        {
            // Word operators are rewritten to && and || first so the scanner below only needs to
            // recognise symbols; the \b boundaries keep names such as brand or order intact.
            expression = Regex.Replace(expression.ToLowerEng(), @"\band\b", "&&");
            expression = Regex.Replace(expression.ToLowerEng(), @"\bor\b", "||");

            Stack<BooleanExpressionNode> nodeStack = new Stack<BooleanExpressionNode>();
            Stack<string> operatorStack = new Stack<string>();

            // The index advances inside each branch, since names and operators consume several
            // characters. Example: "a and b or c" becomes "a && b || c"; at || the pending and has
            // precedence 2, which is at least 1, so it is reduced to (a and b) first, giving ((a
            // and b) or c).
            for (int i = 0; i < expression.Length;)
            {
                char currentChar = expression[i];

                if (currentChar == '(')
                {
                    operatorStack.Push("(");
                    i++;
                }
                else if (currentChar == ')')
                {
                    // Reduces operators back to the matching "(" so the parenthesised group
                    // becomes a single node on the node stack.
                    while (operatorStack.Count > 0 && operatorStack.Peek() != "(")
                    {
                        BooleanExpressionNode node = CreateOperatorNode(nodeStack, operatorStack.Pop());
                        nodeStack.Push(node);
                    }

                    // Discards the "(" itself so it does not halt later reductions.
                    operatorStack.Pop();
                    i++;
                }
                else if (char.IsLetter(currentChar))
                {
                    string ruleName = ParseRuleName(expression, ref i);
                    if (rules.TryGetValue(ruleName, out var rule))
                    {
                        BooleanExpressionNode ruleNode = new BooleanExpressionNode { Rule = rule };
                        nodeStack.Push(ruleNode);
                    }
                    else
                    {
                        throw new Exception($"Rule '{ruleName}' not found in the dictionary.");

                    }
                }
                else if (currentChar == '!')
                {
                    // Negation applies only to the single rule name right after the !, stored as a
                    // flag on that leaf rather than as a separate node.
                    i++;
                    string ruleName = ParseRuleName(expression, ref i);
                    if (rules.TryGetValue(ruleName, out var rule))
                    {
                        BooleanExpressionNode notNode = new BooleanExpressionNode { Rule = rule, IsNegation = true };
                        nodeStack.Push(notNode);
                    }
                    else
                    {

                        throw new Exception($"Rule '{ruleName}' not found in the dictionary.");
                    }
                }
                else if (currentChar == '&' || currentChar == '|')
                {
                    string operatorName = ParseOperator(expression, ref i);
                    // Using >= makes equal operators left-associative, so a && b && c gives (a &&
                    // b) && c; a "(" on the stack has precedence 0 and so stops this loop at the
                    // group boundary.
                    while (operatorStack.Count > 0 &&
                        Precedence(operatorStack.Peek()) >= Precedence(operatorName))
                    {
                        BooleanExpressionNode node = CreateOperatorNode(nodeStack, operatorStack.Pop());
                        nodeStack.Push(node);
                    }

                    operatorStack.Push(operatorName);
                }
                else
                {
                    // Spaces and any other characters are skipped.
                    i++;
                }
            }

            // Leftover operators are reduced after the scan, and the single node that remains is
            // the root.
            while (operatorStack.Count > 0)
            {
                BooleanExpressionNode node = CreateOperatorNode(nodeStack, operatorStack.Pop());
                nodeStack.Push(node);
            }

            return nodeStack.Pop();
        }

        private string ParseRuleName(string expression, ref int index)
        {
            int start = index;

            // Names run over letters, digits and underscores, leaving index on the first character
            // after the name.
            while (index < expression.Length && (char.IsLetterOrDigit(expression[index]) || expression[index] == '_'))
            {
                index++;
            }

            return expression.Substring(start, index - start);
        }

        private string ParseOperator(string expression, ref int index)
        {
            // Operators are returned in word form, which both Precedence and Evaluate recognise.
            if (expression[index] == '&' && expression[index + 1] == '&')
            {
                index = index + 2;
                return "and";
            }

            if (expression[index] == '|' && expression[index + 1] == '|')
            {
                index = index + 2;
                return "or";
            }

            return string.Empty;
        }

        private int Precedence(string op)
        {
            // and/&& rank 2 and or/|| rank 1; anything else, including "(", ranks 0, while a null
            // or empty op is ranked like and.
            return op.IsNullOrEmpty() ? 2 : op.ToLowerEng() == "and" ? 2 : op.ToLowerEng() == "&&" ? 2 : op.ToLowerEng() == "or" ? 1 : op.ToLowerEng() == "||" ? 1 : 0;
        }

        private BooleanExpressionNode CreateOperatorNode(Stack<BooleanExpressionNode> nodeStack, string op)
        {
            // Right is popped first because the operand pushed last is on top of the stack.
            BooleanExpressionNode right = nodeStack.Pop();
            BooleanExpressionNode left = nodeStack.Pop();

            return new BooleanExpressionNode { Left = left, Right = right, Operator = op };
        }
    }
}
