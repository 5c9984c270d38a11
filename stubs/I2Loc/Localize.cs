// Stand-in for I2 Localization's I2.Loc.Localize component (a library; not the real I2 code).
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    // Puts its term's translation into the TMP_Text on its GameObject: when it starts, when the term is set, and when the language
    // changes; a text already localized in the current language is left as it is until then (I2's LastLocalizedLanguage).
    public class Localize : MonoBehaviour
    {
        public enum TermModification { DontModify, ToUpper }

        static readonly List<Localize> shown = new List<Localize>();

        public string mTerm = string.Empty;
        public TermModification PrimaryTermModifier;
        [System.NonSerialized] string localizedIn;

        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        void Start() => OnLocalize();

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary)) mTerm = primary;
            OnLocalize(true);
        }

        void OnLocalize(bool force = false)
        {
            if (string.IsNullOrEmpty(mTerm)) return;
            if (!shown.Contains(this)) shown.Add(this);
            var text = GetComponent<TMP_Text>();
            if (text == null || !force && localizedIn == LocalizationManager.CurrentLanguage) return;
            localizedIn = LocalizationManager.CurrentLanguage;
            string translation = LocalizationManager.GetTranslation(mTerm);
            text.text = PrimaryTermModifier == TermModification.ToUpper ? translation.ToUpper() : translation;
        }

        internal static void LocalizeAll()
        {
            shown.RemoveAll(l => l == null);
            foreach (var l in shown.ToArray()) l.OnLocalize();
        }
    }
}
