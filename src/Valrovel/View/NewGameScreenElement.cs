namespace Valrovel.View {
    using UnityEngine;

    /// <summary>
    /// Functions as a sub screen within the
    ///   <see cref="NewGameScreen"/>.
    /// <para>Each element should be activated according to the current <see cref="NewGameScreen.EState"/>.</para>
    /// </summary>
    public abstract class NewGameScreenElement : ScreenElement<NewGameScreen> {
        public bool IsActive { get; private set; }

        /// <summary>
        /// Activate / deactivate this section according to the current Screen State.
        /// </summary>
        /// <param name="isActive"></param>
        public virtual void SetActive( bool isActive ) {
            // The object is activated before TweenRefresh, which skips objects that are not active
            // in the hierarchy.
            gameObject.SetActive( isActive );
            IsActive = isActive;

            if( isActive ) {
                // Only activation tweens. Deactivation hides the object immediately, without an
                // out tween.
                Screen.TweenRefresh( gameObject );
            }
        }

        public abstract string GetSubScreenTag();

        public abstract string GetContinueTag();

        public abstract void OnBack();

        public abstract void OnContinue();
    }
}
