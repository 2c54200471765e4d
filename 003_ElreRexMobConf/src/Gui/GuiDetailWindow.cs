/*
 * Defines the detail-window contract and the unlock window for one MobItem. The owner calls Show,
 * calls Update each frame, and polls Active to learn when to close and Hide the window. In the
 * unlock window, Buy checks requirements through MobGlobal.Local.CheckRequirements and swaps to a
 * confirmation screen. The confirm button there calls MobGlobal.Buy and marks the item unlocked on
 * success. Cancel, or a confirmed buy, clears Active.
 */
using System;
using UnityEngine;

namespace ElreRex.MobConf.Gui
{
    /// <summary>
    /// Base Class for Detail windows
    /// </summary>
    public abstract class GuiDetailWindow
    {
        /// <summary>
        /// Cleared by the window's own button handlers; callers read it after Update to decide when
        /// to hide the window.
        /// </summary>
        protected bool m_Active;
        public bool Active { get { return m_Active; } }
        protected bool m_Success;
        public bool Success { get { return m_Success; } }

        public abstract void Update();
        public abstract void Show();
        public abstract void Hide();
    }

    public class GuiUnlockItemWindow : GuiDetailWindow
    {
        private MobItem m_Item;
        private GuiButton m_BuyButton;
        private GuiButton m_CancelButton;
        private GuiButton m_BuyConfirmButton;
        private GuiButton m_CancelConfirmButton;

        private String m_Headline;
        private String m_Requirements;
        private String m_Description;

        private bool m_AreYouShure;
        private bool m_AlreadyUnlocked;

        public GuiUnlockItemWindow(MobItem item)
        {
            m_Item = item;

            // Button sizes come from the integer screen height: two fifths of it wide, one fifth
            // tall. At 1080 high that is 432 by 216, with Buy at x = width - 432, y = 864, and
            // Cancel at the same y from the left edge.
            m_BuyButton = new GuiButton(new Rect(Screen.width - Screen.height / 5 * 2 , Screen.height - Screen.height / 5, Screen.height / 5 * 2, Screen.height / 5), MobGlobal.Config.GuiElements[MobGlobal.Config.BuyGuiElement]);
            m_BuyButton.OnClick += BuyClick;

            m_CancelButton = new GuiButton(new Rect(0, Screen.height - Screen.height / 5, Screen.height / 5 * 2, Screen.height / 5), MobGlobal.Config.GuiElements[MobGlobal.Config.BackGuiElement]);

            // Confirmation buttons meet at the screen center: Cancel ends on the center line and
            // Buy starts there.
            m_BuyConfirmButton = new GuiButton(new Rect(Screen.width * 0.5f, Screen.height * 0.5f, Screen.height / 5 * 2, Screen.height / 5), MobGlobal.Config.GuiElements[MobGlobal.Config.BuyGuiElement]);
            m_CancelConfirmButton = new GuiButton(new Rect(Screen.width * 0.5f - Screen.height / 5 * 2, Screen.height * 0.5f, Screen.height / 5 * 2, Screen.height / 5), MobGlobal.Config.GuiElements[MobGlobal.Config.BackGuiElement]);

            m_Headline = item.Name;
            m_Requirements = item.RequirementString;
            m_Description = item.Description;

            // Captured once here; when true, Show never reveals the Buy button.
            m_AlreadyUnlocked = item.isUnlocked;

            m_Active = true;

            m_AreYouShure = false;

            // Both cancel buttons share CancelClick, which only clears Active.
            m_BuyConfirmButton.OnClick += BuyConfirmClick;
            m_CancelButton.OnClick += CancelClick;
            m_CancelConfirmButton.OnClick += CancelClick;

        }

        private void BuyConfirmClick(object sender, EventArgs e)
        {
            // Active is cleared before the purchase whatever its result, so the owner closes the
            // window even when Buy returns false.
            m_Active = false;
            if (MobGlobal.Buy(m_Item))
            {
                m_AlreadyUnlocked = true;
            }
        }

        public void BuyClick(object sender, EventArgs e)
        {
            String errorMessage;
            // On failure the window stays on the detail screen and only logs the message.
            if (MobGlobal.Local.CheckRequirements(m_Item, out errorMessage))
            {
                m_Active = true;
                m_AreYouShure = true;
                m_BuyButton.Hide();
                m_CancelButton.Hide();

                m_BuyConfirmButton.Show();
                m_CancelConfirmButton.Show();
            }
            else
            {
                Debug.Log("No no no!!!");
                Debug.LogError(errorMessage);
            }

        }

        public void CancelClick(object sender, EventArgs e)
        {
            m_Active = false;
        }

        public override void Show()
        {
            m_Active = true;
            // Reopening always starts on the detail screen rather than the confirmation prompt.
            m_AreYouShure = false;
            if (!m_AlreadyUnlocked)
                m_BuyButton.Show();

            m_CancelButton.Show();
        }

        public override void Hide()
        {
            // Hides all four buttons, so whichever screen was showing is fully removed.
            m_BuyButton.Hide();
            m_BuyConfirmButton.Hide();
            m_CancelButton.Hide();
            m_CancelConfirmButton.Hide();
        }

        public override void Update()
        {

            // Only text is drawn here; the buttons draw through their own update callbacks. Rows
            // are a quarter of the screen tall, and fonts scale with integer height: height/10 for
            // the headline and height/16 for the rest. At 1080 high that gives 108 and 67.
            if (!m_AreYouShure)
            {
                MobGlobal.GuiRepository.RenderText(
                    new Rect(0, 0,
                    Screen.width, Screen.height * 0.25f),
                    m_Headline, (int)(Screen.height / 10));

                MobGlobal.GuiRepository.RenderText(
                    new Rect(0, Screen.height * 0.25f,
                    Screen.width, Screen.height * 0.25f),
                    m_Requirements, (int)(Screen.height / 16));

                MobGlobal.GuiRepository.RenderText(
                    new Rect(0, Screen.height * 0.5f,
                    Screen.width, Screen.height * 0.25f),
                    m_Description, (int)(Screen.height / 16));
            }
            else
            {

                MobGlobal.GuiRepository.RenderText(
                    new Rect(Screen.width * 0.25f, Screen.height * 0.15f,
                    Screen.width * 0.5f, Screen.height * 0.5f),
                    "Are you shure??", (int)(Screen.height * 0.07f));

            }

        }
    }
}
