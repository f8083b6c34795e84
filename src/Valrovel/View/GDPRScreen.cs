/*
 * Shows a consent screen whose privacy button opens a web page and whose opt-in, limited and
 * opt-out buttons all just close it. Closing runs the callback last given to Setup, or enters the
 * title context when there is none; AstroInitialise must run first to wire the buttons.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Valrovel.View
{
	public class GDPRScreen : AstroViewElement
	{
		[Header("Privacy")]
		[SerializeField] private Button adPrivacy;

		[Header("Buttons")]
		[SerializeField] private Button optInButton;
		[SerializeField] private Button limitedButton;
		[SerializeField] private Button optOutButton;

		public override void AstroInitialise(Controller astroController)
		{
			base.AstroInitialise(astroController);

			this.adPrivacy.onClick.AddListener(this.OpenIxrevioPrivacy);

			this.optInButton.onClick.AddListener(this.OptIn);
			this.limitedButton.onClick.AddListener(this.LimitedOptIn);
			this.optOutButton.onClick.AddListener(this.OptOut);
		}

		/// <summary>
		/// Stays null unless Setup received a callback, and is kept across closes until Setup is
		/// called again.
		/// </summary>
		private Action onBack;
		public void Setup(Action onBack = null)
		{
			this.onBack = onBack;
		}

		void OptIn()
		{
			this.Close();
		}

		void LimitedOptIn()
		{
			this.Close();
		}

		void OptOut()
		{
			this.Close();
		}

		void Close()
		{
			if (this.onBack != null)
			{
				this.onBack();
			}
			else
			{
				this.astroController.clientViewer.EnterTitleContext();
			}
		}

		void OpenIxrevioPrivacy()
		{
			Application.OpenURL("https://www.studio.example/privacy");
		}
	}
}
