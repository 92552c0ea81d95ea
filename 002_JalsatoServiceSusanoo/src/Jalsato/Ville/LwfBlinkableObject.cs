/*
 * Drives the alpha of the LWF root movie from two coroutines. Setting IsBlink true swings alpha
 * between about 0.5 and 1.0 each frame until IsBlink is cleared. Setting IsFadeOut true fades
 * alpha down to 0.5 and holds it there. Both share mAlpha, and each in-progress flag keeps a
 * second copy of its coroutine from starting.
 */
using System.Collections;

namespace Jalsato.Ville
{
    /// <summary>
    /// イベント処理が可能なLwfObjectをブリンキングをします
    /// </summary>
    public class LwfBlinkableObject : LWFFireEventObject
    {
        //! 点滅を制御するか?
        bool mIsBlink = false;
        /// <summary>
        /// Clearing it ends the loop on the next frame and restores full alpha; setting it true
        /// again before that keeps the same loop running, since mIsBlinking is still set.
        /// </summary>
        public bool IsBlink
        {
            get { return mIsBlink; }
            set
            {
                bool old_state = mIsBlink;
                mIsBlink = value;
                // アニメーションしていなくて（誤って別の処理が入らないように）、変更されて、更新中じゃなかったら更新を開始する
                if (false == old_state && true == mIsBlink && false == mIsBlinking)
                {
                    StartCoroutine("UpdateBlink");
                }
            }
        }
        bool mIsBlinking = false;   //! 点滅の更新中か?
        float mAlpha = 1.0f;
        float mAlphaStep = -0.01f;
        float mAlphaTarget = 0.5f;

        bool mIsFadeOut = false;
        /// <summary>
        /// Stays true after the fade finishes, so it must be set false before setting it true can
        /// restart the fade.
        /// </summary>
        public bool IsFadeOut
        {
            get { return mIsFadeOut;}
            set
            { 
                bool old_state = mIsFadeOut;
                mIsFadeOut = value;
                // アニメーションしていなくて（誤って別の処理が入らないように）、変更されて、更新中じゃなかったら更新を開始する
                if( false == old_state && true == mIsFadeOut && false == mIsFadeOuting){
                    StartCoroutine("UpdateFadeOut");
                }
            }
        }
        bool mIsFadeOuting = false;
        float mFadeStep = 0.05f;
        float mFadeTarget = 0.5f;
        
        /// <summary>
        /// 点滅更新
        /// </summary>
        private IEnumerator UpdateBlink()
        {
            mAlpha = 1.0f;
            mIsBlinking = true;
            while (mIsBlink)
            {
                if (null != lwf)
                {
                    // Starting at 1.0 with step -0.01, alpha falls for about 51 frames to 0.49,
                    // then the step flips; the value past either bound is applied for that frame,
                    // and the step's sign carries over to the next run.
                    mAlpha += mAlphaStep;
                    if (mAlpha < mAlphaTarget || mAlpha > 1.0f)
                    {
                        mAlphaStep = -mAlphaStep;
                    }

                    lwf.rootMovie.SetAlpha(mAlpha);
                }

                yield return null;
            }
            mAlpha = 1.0f;
            if (null != lwf)
            {
                lwf.rootMovie.SetAlpha(1.0f);
            }

            mIsBlinking = false;
        }


        /// <summary>
        /// フェードアウト更新
        /// </summary>
        private IEnumerator UpdateFadeOut()
        {
            mAlpha = 1.0f;
            mIsFadeOuting = true;
            while (mIsFadeOut)
            { 
                if( null != lwf  )
                {
                    // At 0.05 per frame, 1.0 reaches the 0.5 target in about 10 frames, is clamped
                    // there, and the loop ends without restoring alpha.
                    mAlpha -= mFadeStep;
                    if( mAlpha <= mFadeTarget)
                    {
                        mAlpha = mFadeTarget;
                    }
                    lwf.rootMovie.SetAlpha(mAlpha);
                    if( mAlpha <= mFadeTarget )
                        break;
                }
                yield return null;
            }

			mIsFadeOuting = false;
        }
    }
}
