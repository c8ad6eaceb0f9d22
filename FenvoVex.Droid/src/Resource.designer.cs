#pragma warning disable 1591

namespace FenvoVex.Droid {
    public partial class Resource {
        
        public Resource() {
        }
        
        public class Animation {
            
            public const int abc_fade_in = 2130968576;
            
            public const int abc_fade_out = 2130968577;
            
            public const int abc_grow_fade_in_from_bottom = 2130968578;
            
            public const int abc_popup_enter = 2130968579;
            
            public const int abc_popup_exit = 2130968580;
            
            public const int abc_shrink_fade_out_from_bottom = 2130968581;
            
            public const int abc_slide_in_bottom = 2130968582;
            
            public const int abc_slide_in_top = 2130968583;
            
            public const int abc_slide_out_bottom = 2130968584;
            
            public const int abc_slide_out_top = 2130968585;
            
            public const int abc_tooltip_enter = 2130968586;
            
            public const int abc_tooltip_exit = 2130968587;
            
            public const int btn_checkbox_indeterminate_to_checked_box_inner_merged_animation = 2130968588;
            
            public const int btn_checkbox_indeterminate_to_checked_box_outer_merged_animation = 2130968589;
            
            public const int btn_checkbox_indeterminate_to_checked_icon_null_animation = 2130968590;
            
            public const int btn_checkbox_to_checked_box_inner_merged_animation = 2130968591;
            
            public const int btn_checkbox_to_checked_box_outer_merged_animation = 2130968592;
            
            public const int btn_checkbox_to_checked_icon_null_animation = 2130968593;
            
            public const int btn_checkbox_to_indeterminate_from_checked_box_inner_merged_animation = 2130968594;
            
            public const int btn_checkbox_to_indeterminate_from_checked_icon_null_animation = 2130968595;
            
            public const int btn_checkbox_to_indeterminate_from_unchecked_box_inner_merged_animation = 2130968596;
            
            public const int btn_checkbox_to_indeterminate_from_unchecked_box_outer_merged_animation = 2130968597;
            
            public const int btn_checkbox_to_indeterminate_from_unchecked_icon_null_animation = 2130968598;
            
            public const int btn_checkbox_to_unchecked_box_inner_merged_animation = 2130968599;
            
            public const int btn_checkbox_to_unchecked_check_path_merged_animation = 2130968600;
            
            public const int btn_checkbox_to_unchecked_from_indeterminate_box_inner_merged_animation = 2130968601;
            
            public const int btn_checkbox_to_unchecked_from_indeterminate_check_path_merged_animation = 2130968602;
            
            public const int btn_checkbox_to_unchecked_from_indeterminate_icon_null_animation = 2130968603;
            
            public const int btn_checkbox_to_unchecked_icon_null_animation = 2130968604;
            
            public const int design_bottom_sheet_slide_in = 2130968605;
            
            public const int design_bottom_sheet_slide_out = 2130968606;
            
            public const int design_snackbar_in = 2130968607;
            
            public const int design_snackbar_out = 2130968608;
            
            public const int lb_decelerator_2 = 2130968609;
            
            public const int lb_decelerator_4 = 2130968610;
            
            public const int SfChart_Fade_In = 2130968611;
            
            public const int SfChart_Fade_Out = 2130968612;
            
            public const int SfChart_Scale_In = 2130968613;
            
            public const int SfChart_Scale_Out = 2130968614;
            
            static Animation() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Animation() {
            }
        }
        
        public class Animator {
            
            public const int design_appbar_state_list_animator = 2131034112;
            
            public const int design_fab_hide_motion_spec = 2131034113;
            
            public const int design_fab_show_motion_spec = 2131034114;
            
            public const int lb_guidedactions_item_pressed = 2131034115;
            
            public const int lb_guidedactions_item_unpressed = 2131034116;
            
            public const int lb_guidedstep_slide_down = 2131034117;
            
            public const int lb_guidedstep_slide_up = 2131034118;
            
            public const int lb_onboarding_description_enter = 2131034119;
            
            public const int lb_onboarding_logo_enter = 2131034120;
            
            public const int lb_onboarding_logo_exit = 2131034121;
            
            public const int lb_onboarding_page_indicator_enter = 2131034122;
            
            public const int lb_onboarding_page_indicator_fade_in = 2131034123;
            
            public const int lb_onboarding_page_indicator_fade_out = 2131034124;
            
            public const int lb_onboarding_start_button_fade_in = 2131034125;
            
            public const int lb_onboarding_start_button_fade_out = 2131034126;
            
            public const int lb_onboarding_title_enter = 2131034127;
            
            public const int lb_playback_bg_fade_in = 2131034128;
            
            public const int lb_playback_bg_fade_out = 2131034129;
            
            public const int lb_playback_controls_fade_in = 2131034130;
            
            public const int lb_playback_controls_fade_out = 2131034131;
            
            public const int lb_playback_description_fade_in = 2131034132;
            
            public const int lb_playback_description_fade_out = 2131034133;
            
            public const int lb_playback_rows_fade_in = 2131034134;
            
            public const int lb_playback_rows_fade_out = 2131034135;
            
            public const int mtrl_btn_state_list_anim = 2131034136;
            
            public const int mtrl_btn_unelevated_state_list_anim = 2131034137;
            
            public const int mtrl_chip_state_list_anim = 2131034138;
            
            public const int mtrl_fab_hide_motion_spec = 2131034139;
            
            public const int mtrl_fab_show_motion_spec = 2131034140;
            
            public const int mtrl_fab_transformation_sheet_collapse_spec = 2131034141;
            
            public const int mtrl_fab_transformation_sheet_expand_spec = 2131034142;
            
            static Animator() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Animator() {
            }
        }
    }
}
#pragma warning restore 1591
