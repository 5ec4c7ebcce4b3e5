/*
 * Shows the current answer of a multiple-select product question and saves it as one packet per
 * chosen product. Init fills SelectedProducts[0] from the session's packets for the question and
 * falls back to persisted answers when the session has none. ChooseItem opens
 * MultipleSelectListViewModel with the current selections. The messenger subscription made in the
 * constructor receives that list's MultipleSelectUpdatedMessage and replaces the selections when
 * the question id matches. SaveData removes the question's existing packets, then writes one
 * packet per selected product through the base SaveData. Dispose releases the subscription token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;

using MvvmCross.Plugins.Messenger;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class MultipleSelectQuestionViewModel : BaseChildQuestionViewModel
    {
        /// <summary>
        /// Kept so that Dispose can end the messenger subscription made in the constructor.
        /// </summary>
        private readonly MvxSubscriptionToken _multiSelectToken;
        /// <summary>
        /// Only element 0 is used. Init adds it, and MultiSelectUpdated replaces it.
        /// </summary>
        private ObservableCollection<ProductListVOList> _selectedProducts = new ObservableCollection<ProductListVOList>();
        private IList<Packet> _packetAnswers;
        private MvxCommand _chooseItemCommand;

        public ObservableCollection<ProductListVOList> SelectedProducts
        {
            get { return _selectedProducts; }
            set { _selectedProducts = value; RaisePropertyChanged(() => SelectedProducts); }
        }

        public IList<Packet> PacketAnswers
        {
            get { return _packetAnswers; }
            set { _packetAnswers = value; RaisePropertyChanged(() => PacketAnswers); }
        }

        public MultipleSelectQuestionViewModel()
        {
            MvxTrace.Trace("MultipleSelectQuestionViewModel()");

            var mvxMessenger = Mvx.Resolve<IMvxMessenger>();
            _multiSelectToken = mvxMessenger.Subscribe<MultipleSelectUpdatedMessage>(MultiSelectUpdated);
        }

        private void MultiSelectUpdated(MultipleSelectUpdatedMessage message)
        {
            // Every instance receives every MultipleSelectUpdatedMessage, so messages for other
            // questions are ignored here.
            if (!Equals(Question.QuestionId, message.QuestionId))
                return;

            // Clearing and then adding keeps exactly one entry at index 0, the shape that
            // ChooseItem, SaveData and IsQuestionAnswered index into. The selected colours are
            // applied only when at least one product was chosen.
            SelectedProducts.Clear();
            var productList = new ProductListVOList { ProductList = message.SelectedProducts };

            if(productList.ProductList != null && productList.ProductList.Count > 0)
            {
                productList.AnswerTextColor = Color.SelectedAnswerFont;
                productList.AnswerBackgroundColor = Color.SelectedAnswerView;
            }
            SelectedProducts.Add(productList);
            RaiseAllPropertiesChanged();
        }

        public void Init(string stringSurveyId, Guid id, int questionIndex, long questionId)
        {
            base.Init(stringSurveyId, id, questionIndex, questionId);

            var userSessionState = AppContext.GetAppContext().UserSessionState;
            // Adds the single entry that the loop below and SaveData address as
            // SelectedProducts[0].
            SelectedProducts.Add(new ProductListVOList());

            PacketAnswers = userSessionState.GetPackets(Id, Question.QuestionId);

            // Session packets take priority, and persisted answers are read only when the session
            // holds none for this question.
            if (PacketAnswers == null || PacketAnswers.Count == 0)
            {
                var persistedAnswer = AppContext.GetAppContext().GetPersistedAnswers(LocationId, TerritoryId, SurveyId, Question.QuestionId);
                if (persistedAnswer != null && persistedAnswer.Count > 0)
                {
                    PacketAnswers = new List<Packet>();
                    foreach (var answer in persistedAnswer)
                    {
                        PacketAnswers = answer.Answer;
                    }
                }
            }

            if(PacketAnswers != null)
            {
                foreach (var packetAnswer in PacketAnswers)
                {
                    // Each packet contributes at most its first answer for this question, which
                    // matches the one-product-per-packet layout that SaveData writes.
                    var answer = packetAnswer.Answers.FirstOrDefault(s => s.QuestionId == Question.QuestionId);
                    if (answer != null)
                    {
                        SelectedProducts[0].ProductList.Add(new ProductListVO
                        {
                            ProductId = answer.ProductId,
                            Name = answer.ProductText,
                            IsSelected = true
                        });
                        SelectedProducts[0].AnswerBackgroundColor = Color.SelectedAnswerView;
                        SelectedProducts[0].AnswerTextColor = Color.SelectedAnswerFont;
                    }
                }
            }
        }

        public ICommand ChooseItemCommand
        {
            get
            {
                _chooseItemCommand = _chooseItemCommand ?? new MvxCommand(ChooseItem);
                return _chooseItemCommand;
            }
        }

        private void ChooseItem()
        {
            var userSessionState = AppContext.GetAppContext().UserSessionState;
            var currentSurveyQuestionIndex = userSessionState.GetCurrentSurveyQuestionIndex(SurveyId, LocationId);

            // Produces the comma-separated string that MultipleSelectListViewModel.Init splits on
            // commas to mark earlier selections.
            string itemsSelected = string.Join(",", SelectedProducts[0].ProductList);
            ShowViewModel<MultipleSelectListViewModel>(new
            {
                stringSurveyId = SurveyId,
                id = Id,
                questionIndex = currentSurveyQuestionIndex,
                selectedItems = itemsSelected

            });
        }

        public override void Dispose()
        {
            _multiSelectToken.Dispose();
        }

        public override void SaveData()
        {
            SaveData(false);
        }

        public override void SaveData(bool initialViewSetupSave)
        {
            // Old packets are removed first, so deselected products do not remain and an
            // unanswered question is left with no packets.
            AppContext.GetAppContext().UserSessionState.RemovePacketsForQuestion(Id, SurveyId, Question.QuestionId);

            if (IsQuestionAnswered())
            {
                foreach (var answer in SelectedProducts[0].ProductList)
                {
                    // PacketAnswer is reset and rebuilt by UpdatePacket on each pass, and its
                    // Answers list is replaced, so each saved packet carries only the current
                    // product's answer.
                    PacketAnswer = null;
                    UpdatePacket();

                    PacketAnswer.Answers = new List<PacketAnswer>();
                    var packetAnswer = new PacketAnswer()
                    {
                        QuestionId = Question.QuestionId,
                        ProductId = answer.ProductId,
                        ProductText = answer.Name,
                        AnswerType = PacketAnswerType.Product
                    };
                    PacketAnswer.Answers.Add(packetAnswer);

                    base.SaveData(true, false, initialViewSetupSave);
                    System.Threading.Tasks.Task.Delay(5).Wait();
                }
            }
        }

        public override bool IsQuestionAnswered()
        {
            // True only when the single entry exists and holds at least one product.
            return SelectedProducts != null && SelectedProducts.Count > 0 && SelectedProducts[0].ProductList.Count > 0;
        }
    }
}
