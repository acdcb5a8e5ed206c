/*
 * Declares element, isotope and element-count contracts, plus a provider that resolves elements by
 * atomic number or symbol. Types with a formula build it through a provider the caller supplies.
 */
using System;
using System.Collections.Generic;
using TopDownProteomics.Chemistry;

namespace TopDown.Chemistry
{
    public interface IHasChemicalFormula
    {
        /// <summary>
        /// The provider is a parameter rather than held state, so each call resolves elements
        /// against whichever provider the caller passes.
        /// </summary>
        IChemicalFormula GetChemicalFormula(IElementProvider elementProvider);
    }
    #region Elements

    /// <summary>
    /// Elements compare both with each other and with plain objects, so collections of them can be
    /// sorted.
    /// </summary>
    public interface IElement : IDualMass, IHasName, IComparable<IElement>, IComparable
    {
        int AtomicNumber { get; }
        string Symbol { get; }
        IList<IIsotope> Isotopes { get; }
    }

    public interface IIsotope 
    {
        double AtomicMass { get; }
        double Abundance { get; }
    }

    public interface IElementCount
    {
        IElement Element { get; }
        int Count { get; }
    }

    public interface IElementProvider
    {
        IElement GetElement(int atomicNumber);
        IElement GetElement(string symbol);
        IEnumerable<IElement> GetElements();
    }
    #endregion
}
