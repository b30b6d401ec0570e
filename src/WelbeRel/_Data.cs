/*
 * Holds the calculator's working data as public fields that _Store saves and loads as one JSON
 * document. This includes variables, the last answer, equation matrices and results, functions,
 * CAS history, matrices, lists and plots. Init builds an empty set with one slot per letter of
 * App.VARS_NAMES, plus one.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System.Linq.Expressions;
using Android.Graphics;
using System.Resources;
using static Android.Resource;

using Color = Android.Graphics.Color;
using WelbeRel;
using Android.Graphics.Drawables;
using ElriRix;

namespace WelbeRel
{
    public class _Data
    {
        public List<Cmplx> variables;

        /// <summary>
        /// ans is created on construction, so it is present even when Init is not called. The other
        /// fields stay null until Init or deserialization sets them.
        /// </summary>
        public Cmplx ans = new Cmplx();

        public List<Cmplx> LinEquRes;
        public List<Cmplx> PolyEquRes;

        public List<string> functions;

        public List<history_item> CAS_history;

        public List<Mtrx> matrixs;
        public List<Lst> lists;
        public List<Plot> Plots;

        public Mtrx LinEquMatr;
        public Mtrx PolyEquMatr;

        public int functions_count;

        /// <summary>
        /// Replaces every collection with a new one; with 26 letters, variables, lists and matrixs
        /// each get 27 default entries.
        /// </summary>
        public void Init()
        {
            variables = new List<Cmplx>();
            lists = new List<Lst>();
            matrixs = new List<Mtrx>();
            LinEquRes = new List<Cmplx>();
            PolyEquRes = new List<Cmplx>();
            functions = new List<string>();
            CAS_history = new List<history_item>();
            LinEquMatr = new Mtrx();
            PolyEquMatr = new Mtrx();
            Plots = new List<Plot>();
            for (int i = 0; i < App.VARS_NAMES.Length + 1; i++)
            {
                variables.Add(new Cmplx());
            }
            for (int i = 0; i < App.VARS_NAMES.Length + 1; i++)
            {
                lists.Add(new Lst());
            }
            for (int i = 0; i < App.VARS_NAMES.Length + 1; i++)
            {
                matrixs.Add(new Mtrx());
            }
        }

        /// <summary>
        /// Returns the largest length among all lists. lists must hold at least one entry, since
        /// lists[0] seeds the maximum; the loop starting at 0 simply compares that entry with
        /// itself.
        /// </summary>
        public int GetMaxListCount()
        {
            int max = lists[0].length;
            for (int i = 0; i < lists.Count; i++)
            {
                if (max < lists[i].length)
                {
                    max = lists[i].length;
                }
            }
            return max;
        }

    }
}
