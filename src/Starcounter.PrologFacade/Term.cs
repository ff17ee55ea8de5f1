/*
 * Wraps a SwiPlCs PlTerm so that query results can be inspected through type tests, name, integer
 * value, arguments and arity without using the Prolog library types.
 */
using SbsSW.SwiPlCs;

namespace Starcounter.PrologFacade
{
    public class Term
    {
        PlTerm term;

        public Term(PlTerm t)
        {
            term = t;
        }

        public bool Atom
        {
            get { return term.IsAtom; }
        }

        public bool Integer
        {
            get { return term.IsInteger; }
        }

        public bool List
        {
            get { return term.IsList; }
        }

        /// <summary>
        /// Lists are returned as their whole text form; any other term gives its functor or atom
        /// name.
        /// </summary>
        public string Name
        {
            get
            {
                if (term.IsList)
                    return term.ToString();
                else
                    return term.Name;
            }
        }

        public int intValue()
        {
            return (int)term;
        }

        public Term getArgument(int i)
        {
            return new Term(term[i]);
        }

        public int Arity
        {
            get { return term.Arity; }
        }

    }
}
