/*
 * Builds the invite-code campaign popup: a dimming black layer, an invite-code input panel, a
 * banner and a row of share and close buttons. Each button press, and each press on the input
 * panel, becomes one InviteCampaignEvent string that the popup dispatches for its owner to handle.
 * The constructor looks up child movies and sets scale and position, init then wires handlers,
 * fills in the texts and attaches the banner, and finalize unhooks and releases them.
 * InputInviteCampaign owns the input button and the text field, and its INPUT and TXT_INPUT events
 * are dispatched again from the popup.
 */
using System;
using LWF;

namespace Jalsato.Service.Susanoo.Ui
{
    // 招待コードキャンペーンのメイン部分
    internal class InviteCampaign : ViewBase
    {
        // 黒の背景
        private Movie _black;

        // バナーのターゲット
        private Movie _targetBanner;

        // インフォメーションの表示物
        private InputInviteCampaign _input;

        // 黒の透明ボタン
        private Button _btnBlack;

        // ボタン
        private ListEx<SubButton> _btns;

        // 招待コード
        private string _inviteCode;

        // セットされた横幅
        private float _width;

        // セットされた縦幅
        private float _height;

        // 横幅
        private int W = 776;

        // 縦幅
        private int H = 548;

        // タブレットか
        private bool _isTablet;

        // 拡大の倍率
        private float _mcScale = 1;
        
        /// <summary>
        /// On a tablet the whole movie is drawn at 1.5 times size, so the incoming pixel sizes are
        /// divided by that scale to get sizes in the movie's own units.
        /// </summary>
        public InviteCampaign(Movie mc, float width, float height, bool isTablet) : base(mc)
        {
            // The input panel must exist before init, because init wires its events and calls its
            // init.
            _input = new InputInviteCampaign(this.mc.SearchMovieInstance("inputInviteCampaign"));
            _btns = new ListEx<SubButton>();
            // One SubButton is made for each member of BtnTypeInviteCampaign, and the loop index
            // stands for that member's position, which is how _getBtnInstanceName and
            // _pressBtnEvent pick the matching movie and event.
            for (int i = 0; i < Enum.GetNames(typeof(BtnTypeInviteCampaign)).Length; i++)
            {
                _btns[i] = new SubButton(this.mc.SearchMovieInstance(_getBtnInstanceName(i)));
            }
            // The button inside "black" is used only for its size, which the background is scaled
            // against below.
            _btnBlack = ButtonSearcher.search(this.mc.SearchMovieInstance("black"),"btn");
            _targetBanner = this.mc.SearchMovieInstance("targetBanner");
            _isTablet = isTablet;
            _black = this.mc.SearchMovieInstance("black");

            // タブレットならば
            if (isTablet)
            {
                _mcScale = 1.5f;
            }
            // Sizes below are in the scaled movie's own units; for example a 1536-wide tablet
            // screen gives a _width of 1024.
            this.mc.scaleX = this.mc.scaleY = _mcScale;

            _width = width / _mcScale;
            _height = height / _mcScale;
            // The black layer starts one full width and height up and to the left of the centered
            // origin and is scaled to twice that size. With a _width of 1024 it runs from -1024 to
            // +1024, so it covers the screen from the center outward.
            _black.x = -MathEx.Floor(_width);
            _black.y = -MathEx.Floor(_height);
            _black.scaleX = _width / _btnBlack.width * 2;
            _black.scaleY = _height / _btnBlack.height * 2;
            _black.alpha = BLACK_FRONT_ALPHA;
            // The movie is centered on the screen, which the black layer's placement above relies
            // on.
            setX(width / 2);
            setY(height / 2);

        }

        // 初期化
        public void init(string inviteCode, string bannerName)
        {
            // The input panel's own handlers are registered before its events are forwarded here,
            // so an owner listening on this popup receives INPUT and TXT_INPUT.
            _input.init();
            _input.AddEH(InviteCampaignEvent.INPUT, () =>
            {
                DispatchE(InviteCampaignEvent.INPUT);
            });
            _input.AddEH(InviteCampaignEvent.TXT_INPUT, () =>
            {
                DispatchE(InviteCampaignEvent.TXT_INPUT);
            });
            // The invite code is kept and also written to the "txtInviteCode" text field.
            _inviteCode = inviteCode;
            setTxt("txtInviteCode", inviteCode);
            _setTxts();
            InviteCampaign self = this;
            for (int i = 0; i < Enum.GetNames(typeof(BtnTypeInviteCampaign)).Length; i++)
            {
                // Handlers are added before each button's init, and each index gets the event that
                // _pressBtnEvent maps to it.
                _btns[i].AddEH(SubButton.PRESS, _pressBtnEvent(i));
                _btns[i].init();
            }
			
			//バナー
            _attachLWF(_targetBanner, "inviteCampaign.banner" + bannerName, "inviteCampaign.banner" + bannerName);
        }

        // 文章のテクスト入力
        private void _setTxts()
        {
            setTxt("infoTitle1", "招待コード");
            setTxt("infoTitle2", "招待コード入力");
            setTxt("infoSubTitle1", "招待コードを入力してもらおう");
            setTxt("infoSubTitle2", "友達の招待コードを入力しよう");
            _btns[0].setTxt("コピー");
        }

        // 各ボタンイベント
        private Action _pressBtnEvent(int btnType)
        {
            // Index to event: 0 COPY, 1 LINE, 2 GOOGLE, 3 TWITTER, 4 FACEBOOK, 5 CLOSE. Any other
            // index gets a handler that does nothing.
            switch (btnType)
            {
                case 0:
                    return () =>
                    {
                        DispatchE(InviteCampaignEvent.COPY);
                    };
                case 1:
                    return () =>
                    {
                        DispatchE(InviteCampaignEvent.LINE);
                    };
                case 2:
                    return () =>
                    {
                        DispatchE(InviteCampaignEvent.GOOGLE);
                    };
                case 3:
                    return () =>
                    {
                        DispatchE(InviteCampaignEvent.TWITTER);
                    };
                case 4:
                    return () =>
                    {
                        DispatchE(InviteCampaignEvent.FACEBOOK);
                    };
                case 5:
                    return () =>
                    {
                        DispatchE(InviteCampaignEvent.CLOSE);
                    };
                default:
                    return () =>
                    {
                    };

            }
        }

        // インスタンス名の文字列返却
        private string _getBtnInstanceName(int btnType)
        {
            // Same index order as _pressBtnEvent. Any other index falls back to the copy button's
            // instance name.
            switch (btnType)
            {
                case 0:
                    return "btnCopyInviteCampaign";
                case 1:
                    return "btnLineInviteCampaign";
                case 2:
                    return "btnGoogleInviteCampaign";
                case 3:
                    return "btnTwitterInviteCampaign";
                case 4:
                    return "btnFacebookInviteCampaign";
                case 5:
                    return "btnCloseInviteCampaign";
                default:
                    return "btnCopyInviteCampaign";
            }
        }

        public void SetInviteCodeTxt(string codeTxt)
        {
            // Writes to the "txt" field in the input panel's mask set, the same field getInputTxt
            // reads.
            _input.setInputTxt(codeTxt);
        }

        public string GetInviteCodeTxt()
        {
            return _input.getInputTxt();
        }

        public override void finalize()
        {
            _black = null;
            _targetBanner = null;
            
            
            // The input panel is finalized before its reference is dropped, because the panel
            // releases its own button.
            _input.finalize();
            _input = null;
            _btnBlack = null;
            // Each button has its PRESS handler cleared before it is finalized, which undoes the
            // wiring that init added.
            for (int i = 0; i < Enum.GetNames(typeof(BtnTypeInviteCampaign)).Length; i++)
            {
                _btns[i].ClearEH(SubButton.PRESS);
                _btns[i].finalize();
                _btns[i] = null;
            }
            _btns = null;
        }
    }

    // 招待コードキャンペーンのイベント
    internal class InviteCampaignEvent
    {
        // 閉じる
        public const string CLOSE = "CLOSE_InviteCampaignEvent";
        
        // テクスト入力
        public const string TXT_INPUT = "TXT_INPUT_InviteCampaignEvent";
        
        // 入力
        public const string INPUT = "INPUT_InviteCampaignEvent";

        // コピー
        public const string COPY = "COPY_InviteCampaignEvent";

        // LINE招待
        public const string LINE = "LINE_InviteCampaignEvent";

        // GOOGLE招待
        public const string GOOGLE = "GOOGLE_InviteCampaignEvent";

        // TWITTER招待
        public const string TWITTER = "TWITTER_InviteCampaignEvent";

        // FACEBOOK招待
        public const string FACEBOOK = "FACEBOOK_InviteCampaignEvent";
    }

    // 招待コードキャンペーンの入力画面
    internal class InputInviteCampaign : ViewBase
    {
        // 入力のボタン
        private SubButton _btnInput;
        // テキスト用ボタン
        private Button _btnTxtInput;

        // テキストマスクセット
        private Movie _inputMaskSet;

        /// <summary>
        /// Looks up the input button, the transparent button over the text area, and the mask set
        /// that holds the "txt" field.
        /// </summary>
        public InputInviteCampaign(Movie mc) : base(mc)
        {
            _btnInput = new SubButton(this.mc.SearchMovieInstance("btnInputInviteCampaign"));
            _btnTxtInput = ButtonSearcher.search(this.mc , "btnTxtInput");
            _inputMaskSet = this.mc.SearchMovieInstance("inputMaskSet");
        }

        public void init()
        {
            InputInviteCampaign self = this;
            // A press on the input button raises INPUT, and a press on the text area raises
            // TXT_INPUT. InviteCampaign.init dispatches both again.
            _btnInput.AddEH(SubButton.PRESS, () =>
            {
                self.DispatchE(InviteCampaignEvent.INPUT);
            });
            _btnInput.init();
            _btnInput.setTxt("入力");
            
            _btnTxtInput.AddEH(LwfButtonEvent.PRESS,()=>
            {
                self.DispatchE(InviteCampaignEvent.TXT_INPUT);
            });
            // The text field starts empty on each init, so a code typed earlier is not shown
            // again.
            _inputMaskSet.SetText("txt","");
        }

        public void setInputTxt(string txt)
        {
            _inputMaskSet.SetText("txt" , txt);
        }

        public string getInputTxt()
        {
            // Returns whatever the "txt" field holds now, including text written with setInputTxt.
            return _inputMaskSet.GetText("txt");
        }

        public override void finalize()
        {
            // Only the SubButton gets finalize; the other fields are references that are just
            // dropped.
            _btnInput.finalize();
            _btnInput = null;
            _btnTxtInput = null;
            _inputMaskSet = null;
        }
    }
}
