/*
 * Builds the About overlay as a UI Toolkit element tree. The constructor loads a font, stacks a
 * header, a vertical scroll area and a footer inside one panel, and ends hidden. `Show` and `Hide`
 * switch the root's `style.display` and keep `isOpen` in step with it. Both close buttons go
 * through `OnCloseRequested`, which only raises `CloseRequested`. The dialog never hides itself,
 * so whoever subscribes must call `Hide`. Static helpers build the logo cards, learning cards and
 * two-language credit blocks, and tag every element with class names for the stylesheet to target.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace HarmonicOscillator.Unity.UI
{
    public sealed class AboutDialogView : VisualElement
    {
        /// <summary>
        /// Path to a texture under a Resources folder, given without a file extension.
        /// `CreateLogoCard` does not check the load result, so a missing asset leaves an empty
        /// `Image` rather than throwing.
        /// </summary>
        private const string DepartmentLogoResource = "Branding/dit-uop-logo-regular-red";
        private const string SodaLogoResource = "Branding/soda-logo";
        /// <summary>
        /// Reflects whether the root is displayed. It changes only in `Show` and `Hide`, and the
        /// constructor ends with `Hide`, so `IsOpen` reads false until `Show` is called.
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Raised by both the header X button and the footer Close button. With no subscriber a
        /// click does nothing visible, because `OnCloseRequested` does not call `Hide`.
        /// </summary>
        public event Action CloseRequested;

        public bool IsOpen => isOpen;

        public AboutDialogView()
        {
            var font = Resources.Load<Font>("Documentation/Fonts/DejaVuSans");
            // A missing font makes construction throw instead of falling back to a default, so a
            // build without this asset cannot create the dialog at all.
            if (font == null)
            {
                throw new InvalidOperationException("About dialog font is missing.");
            }

            // Set on the root because the font definition is an inherited style, so every
            // descendant label, including the Greek credit lines, uses this face unless a
            // stylesheet overrides it.
            style.unityFontDefinition = FontDefinition.FromFont(font);
            name = "about-dialog";
            // The root acts as the full-window overlay and the panel added below holds the visible
            // content. The layout itself comes from the stylesheet rules for these class names.
            AddToClassList("about-overlay");
            var panel = new VisualElement { name = "about-dialog-panel" };
            panel.AddToClassList("about-dialog-panel");

            var header = new VisualElement();
            header.AddToClassList("about-header");
            var heading = new VisualElement();
            heading.AddToClassList("about-heading");
            var eyebrow = new Label("ABOUT THE DIGITAL LABORATORY");
            eyebrow.AddToClassList("about-eyebrow");
            var title = new Label("Harmonic Oscillator — Numerical Methods Laboratory")
            {
                name = "about-title",
            };
            title.AddToClassList("about-title");
            heading.Add(eyebrow);
            heading.Add(title);

            // The `Button(Action)` constructor registers `OnCloseRequested` as the click handler.
            // The footer Close button reuses the same handler, so both buttons behave identically.
            var closeButton = new Button(OnCloseRequested)
            {
                name = "about-close-button",
                text = "X",
                tooltip = "Close About",
            };
            closeButton.AddToClassList("dialog-close-button");
            header.Add(heading);
            header.Add(closeButton);
            panel.Add(header);

            var accentLine = new VisualElement();
            accentLine.AddToClassList("about-accent-line");
            panel.Add(accentLine);

            // Only the middle content scrolls. The header and footer are siblings of this view
            // inside the panel, so they stay in place while long content scrolls.
            var scrollView = new ScrollView(ScrollViewMode.Vertical)
            {
                name = "about-scroll",
            };
            scrollView.AddToClassList("about-scroll");

            var identity = new VisualElement();
            identity.AddToClassList("about-identity");
            // Arguments are passed positionally in the order `CreateLogoCard` declares them:
            // resource path, image element name, tooltip, title, subtitle, extra class. Swapping
            // two strings compiles without error but puts text in the wrong place.
            identity.Add(CreateLogoCard(
                DepartmentLogoResource,
                "about-department-logo",
                "Northbridge Academy emblem",
                "NORTHBRIDGE ACADEMY",
                "Faculty of Applied Sciences\nDivision of Computing",
                "about-department-card"));
            identity.Add(CreateLogoCard(
                SodaLogoResource,
                "about-soda-logo",
                "Numerical Modelling Group logo",
                "NUMERICAL MODELLING GROUP",
                "NM Group • Division of Computing",
                "about-soda-card"));
            scrollView.Add(identity);

            var badge = new Label("DIGITAL LABORATORY  •  CLASSICAL MECHANICS  •  NUMERICAL ANALYSIS");
            badge.AddToClassList("about-badge");
            scrollView.Add(badge);

            var introduction = new Label(
                "An interactive digital laboratory for exploring how numerical algorithms approximate " +
                "the undamped harmonic oscillator. The exact analytical solution and four numerical methods " +
                "run under identical physical parameters and initial conditions, enabling students to observe, " +
                "compare, question and reproduce their behaviour.")
            {
                name = "about-introduction",
            };
            introduction.AddToClassList("about-introduction");
            scrollView.Add(introduction);

            var equation = new Label("m x'' + kx = 0")
            {
                name = "about-equation",
            };
            equation.AddToClassList("about-equation");
            scrollView.Add(equation);

            var learningCards = new VisualElement
            {
                name = "about-learning-cards",
            };
            learningCards.AddToClassList("about-learning-cards");
            learningCards.Add(CreateLearningCard(
                "FROM EQUATION TO ALGORITHM",
                "One initial-value problem is solved by the exact solution, Explicit Euler, " +
                "Symplectic Euler, Velocity Verlet and fourth-order Runge–Kutta."));
            learningCards.Add(CreateLearningCard(
                "EVIDENCE, NOT JUST ANIMATION",
                "The moving mass is connected to calculated data: position error, " +
                "energy drift, phase space and summary metrics reveal the numerical behaviour behind the motion."));
            learningCards.Add(CreateLearningCard(
                "REPRODUCIBLE EXPLORATION",
                "Controlled initial conditions and time step Δt support fair side-by-side comparisons, " +
                "while CSV and JSON export preserve the evidence for further study."));
            scrollView.Add(learningCards);

            var academicIdentity = new VisualElement();
            academicIdentity.AddToClassList("about-academic-identity");
            var academicIdentityTitle = new Label("ACADEMIC IDENTITY");
            academicIdentityTitle.AddToClassList("about-section-title");
            var academicIdentityText = new Label(
                "Northbridge Academy\n" +
                "Faculty of Applied Sciences\n" +
                "Division of Computing\n" +
                "Numerical Modelling Group (NM Group)")
            {
                name = "about-academic-identity-text",
            };
            academicIdentityText.AddToClassList("about-academic-text");
            academicIdentity.Add(academicIdentityTitle);
            academicIdentity.Add(academicIdentityText);
            scrollView.Add(academicIdentity);

            var credits = new VisualElement
            {
                name = "about-credits",
            };
            credits.AddToClassList("about-credits");
            // This heading shares the `about-section-title` class with the academic identity
            // heading, so both sections are styled alike.
            var creditsTitle = new Label("CREDITS & DEVELOPMENT / ΣΥΝΤΕΛΕΣΤΕΣ & ΑΝΑΠΤΥΞΗ");
            creditsTitle.AddToClassList("about-section-title");
            credits.Add(creditsTitle);
            credits.Add(CreateCreditBlock(
                "CONCEPT, EDUCATIONAL DESIGN AND SCIENTIFIC VALIDATION",
                "ΣΥΛΛΗΨΗ, ΕΚΠΑΙΔΕΥΤΙΚΟΣ ΣΧΕΔΙΑΣΜΟΣ ΚΑΙ ΕΠΙΣΤΗΜΟΝΙΚΗ ΕΠΙΚΥΡΩΣΗ",
                "Nikos Andreou — Member of Laboratory Teaching Staff (E.DI.P.)\nPetros Markou — Professor",
                "Νίκος Ανδρέου — Μέλος Ε.ΔΙ.Π.\nΠέτρος Μάρκου — Καθηγητής",
                "about-author-credit"));
            credits.Add(CreateCreditBlock(
                "SOFTWARE DEVELOPMENT",
                "ΑΝΑΠΤΥΞΗ ΛΟΓΙΣΜΙΚΟΥ",
                "Designed and developed by Nikos Andreou and Petros Markou, with assistance from OpenAI Codex for implementation, testing and technical documentation.",
                "Σχεδιάστηκε και αναπτύχθηκε από τον Νίκο Ανδρέου και τον Πέτρο Μάρκου, με τη συνδρομή του OpenAI Codex στην υλοποίηση, στις δοκιμές και στην τεχνική τεκμηρίωση.",
                "about-development-credit"));
            scrollView.Add(credits);
            panel.Add(scrollView);

            var footer = new VisualElement();
            footer.AddToClassList("about-footer");
            var buildInfo = new VisualElement
            {
                name = "about-build-info",
            };
            buildInfo.AddToClassList("about-build-info");
            // `Application.version` and `Application.unityVersion` are read once during
            // construction, so these labels show the values in effect when the dialog was built.
            var version = new Label("Version " + Application.version)
            {
                name = "about-version",
            };
            version.AddToClassList("about-version");
            var technology = new Label("Made with Unity " + Application.unityVersion + "  •  C#  •  UI Toolkit")
            {
                name = "about-technology",
            };
            technology.AddToClassList("about-technology");
            buildInfo.Add(version);
            buildInfo.Add(technology);

            // Same handler as the header X button. It closes only through the `CloseRequested`
            // subscriber.
            var doneButton = new Button(OnCloseRequested)
            {
                name = "about-done-button",
                text = "Close",
            };
            doneButton.AddToClassList("dialog-button");
            doneButton.AddToClassList("about-done-button");
            footer.Add(buildInfo);
            footer.Add(doneButton);
            panel.Add(footer);

            Add(panel);
            // Runs last so the fully built dialog starts invisible with `isOpen` false. The caller
            // must call `Show` to display it.
            Hide();
        }

        /// <summary>
        /// Only flips display and the flag. The element tree built in the constructor is reused, so
        /// repeated Show/Hide cycles create nothing new.
        /// </summary>
        public void Show()
        {
            style.display = DisplayStyle.Flex;
            isOpen = true;
        }

        public void Hide()
        {
            style.display = DisplayStyle.None;
            isOpen = false;
        }

        /// <summary>
        /// Nests the elements as card, then surface, then `Image`, followed by title and subtitle
        /// labels. `additionalClass` lets the two cards share the base class yet be styled
        /// separately. `ScaleToFit` keeps the logo's aspect ratio inside whatever size the
        /// stylesheet gives the image.
        /// </summary>
        private static VisualElement CreateLogoCard(
            string resourcePath,
            string imageName,
            string tooltip,
            string title,
            string subtitle,
            string additionalClass)
        {
            var card = new VisualElement();
            card.AddToClassList("about-logo-card");
            card.AddToClassList(additionalClass);

            var logoSurface = new VisualElement();
            logoSurface.AddToClassList("about-logo-surface");
            var logo = new Image
            {
                name = imageName,
                image = Resources.Load<Texture2D>(resourcePath),
                scaleMode = ScaleMode.ScaleToFit,
                tooltip = tooltip,
            };
            logo.AddToClassList("about-logo-image");
            logoSurface.Add(logo);
            card.Add(logoSurface);

            var logoTitle = new Label(title);
            logoTitle.AddToClassList("about-logo-title");
            card.Add(logoTitle);
            var logoSubtitle = new Label(subtitle);
            logoSubtitle.AddToClassList("about-logo-subtitle");
            card.Add(logoSubtitle);
            return card;
        }

        /// <summary>
        /// Builds a card holding a title label and a body label. Neither label gets a name, so
        /// these are reached only through their classes.
        /// </summary>
        private static VisualElement CreateLearningCard(string title, string body)
        {
            var card = new VisualElement();
            card.AddToClassList("about-learning-card");
            var titleLabel = new Label(title);
            titleLabel.AddToClassList("about-learning-title");
            var bodyLabel = new Label(body);
            bodyLabel.AddToClassList("about-learning-body");
            card.Add(titleLabel);
            card.Add(bodyLabel);
            return card;
        }

        /// <summary>
        /// Joins each English and Greek pair with a newline into a single label, one for the
        /// heading and one for the text. The text label is named `elementName` plus "-text", for
        /// example `about-author-credit-text`, so it can be queried by name.
        /// </summary>
        private static VisualElement CreateCreditBlock(
            string englishHeading,
            string greekHeading,
            string englishText,
            string greekText,
            string elementName)
        {
            var block = new VisualElement
            {
                name = elementName,
            };
            block.AddToClassList("about-credit-block");
            var heading = new Label(englishHeading + "\n" + greekHeading);
            heading.AddToClassList("about-credit-heading");
            var text = new Label(englishText + "\n" + greekText)
            {
                name = elementName + "-text",
            };
            text.AddToClassList("about-credit-text");
            block.Add(heading);
            block.Add(text);
            return block;
        }

        /// <summary>
        /// The null-conditional invoke makes a click with no subscribers a no-op instead of a
        /// `NullReferenceException`.
        /// </summary>
        private void OnCloseRequested()
        {
            CloseRequested?.Invoke();
        }
    }
}
