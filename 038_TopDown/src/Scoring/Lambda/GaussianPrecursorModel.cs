using System;
using MathNet.Numerics.Distributions;
using Quadruple;
using TopDown.Interfaces;

namespace TopDown.Scoring.Lambda;

/// <summary>
///     Calculates the probability that a precursor is a the candiates theoretical mass given standard deviation and the
///     observed candidate mass.
/// </summary>
public class GaussianPrecursorModel : IPrecursorModel
    {
    private readonly Normal _distribution;
    private readonly Quad _minimumLikelihood;
    private readonly double _scalar;
    private readonly double _standardDeviation;

    public GaussianPrecursorModel(double standardDeviation, Quad minimumLikelihood)
        {
        _standardDeviation = standardDeviation;
        _minimumLikelihood = minimumLikelihood;
        // Multiplying the standard normal density by sqrt(2*pi) makes the peak exactly 1, e.g. an
        // error of one standard deviation gives exp(-0.5), about 0.61.
        _scalar = Math.Sqrt(2 * Math.PI);
        //this is mean 0 and std 1, causing us to have to subtract from the normals
        //the normals initial input, which can be thought of as the error between the observed and calculated mass.
        //in order to standardize our error from the mean
        _distribution = new Normal();
        }

    public Quad WorstPrecursorLikelihood => _minimumLikelihood;

    public Quad BestPrecursorLikelihood => 1;

    public Quad GetPrecursorLikelihoodAtMass(double theoreticalMass, double? observedMass)
        {
        // With no observed mass the precursor puts no limit on the candidate, so the likelihood is
        // the best value.
        if (!observedMass.HasValue)
            return 1;
        if (theoreticalMass == observedMass.Value)
            return 1;
        double std_dev = (observedMass.Value - theoreticalMass) / _standardDeviation;

        double lp = _distribution.Density(std_dev) * _scalar;

        // Clamping to the minimum stops a large mass error from driving the product of likelihoods
        // to zero.
        if (lp < _minimumLikelihood)
            {
            return _minimumLikelihood;
            }

        return lp;
        }
    }
