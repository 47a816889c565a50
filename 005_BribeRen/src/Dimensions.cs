/*
 * Supplies window and font sizes as overridable defaults; each font size is a base value times
 * FontSizeFactor, while window sizes are fixed numbers.
 */
namespace BribeRen {
	public class Dimensions {
        public virtual double MainWindowMinWidth {
            get { return 600; }
        }

        public virtual double MainWindowMinHeight {
            get { return 400; }
        }

        public virtual double ModalWindowWidth {
            get { return 442; }
        }

        /// <summary>
        /// Scales all six font sizes at once: an override of 1.25 makes ButtonFontSize 25 and
        /// GeneralTextFontSize 20, and leaves the window sizes unchanged.
        /// </summary>
        public virtual double FontSizeFactor {
            get { return 1; }
        }

        public virtual double ModalWindowTitleFontSize {
            get { return 22 * FontSizeFactor; }
        }

        public virtual double SloganFontSize {
            get { return 24 * FontSizeFactor; }
        }

        public virtual double ButtonFontSize {
            get { return 20 * FontSizeFactor; }
        }

        public virtual double GeneralTextFontSize {
            get { return 16 * FontSizeFactor; }
        }

        public virtual double BreadCrumbFontSize {
            get { return 18 * FontSizeFactor; }
        }

        public virtual double LocalContentItemFontSize {
            get { return 14 * FontSizeFactor; }
        }
	}
}
