using System;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Beschreibt, was eine Stimme können muss.
    /// </summary>
    public interface IStimme : IDisposable
    {
        /// <summary>
        /// False once the voice has permanently given up; the speaker then switches to SAPI.
        /// </summary>
        bool Taugt { get; }
        Ansagestimme Stimme { get; set; }

        /// <summary>
        /// Die Lautstärke, die in der Sitzung gilt (Bereich 0 bis 100).
        /// </summary>
        int Lautstaerke { get; set; }

        /// <summary>
        /// Keeps the current voice when nothing fits.
        /// </summary>
        void Waehle(string sprache);
        void Sag(string text);
        void Schweig();
    }
}
