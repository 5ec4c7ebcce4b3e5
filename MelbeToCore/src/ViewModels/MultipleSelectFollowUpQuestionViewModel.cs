/*
 * Backs a survey question where several products, or equipment sensors, each get their own
 * follow-up answers. Init finds the child questions, restores packets from session state or
 * persisted answers, and builds SelectedProducts in one of three modes: a fixed row per product
 * for temperature questions, a fixed row per sensor in equipment mode, or one row per answered
 * packet. MultiSelectUpdated takes packets sent back through the messenger and merges them into
 * PacketAnswers and SelectedProducts. ChooseItem and AddProduct open
 * MultipleSelectFollowUpListViewModel, Remove deletes the same index from both lists, and SaveData
 * replaces the stored packets for this question with PacketAnswers.
 */
using System;
using MelbeTo.Common;
using MelbeTo.Common.Entities;
using MelbeTo.Core.Helpers;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Messenger;


using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Debug = System.Diagnostics.Debug;
using AppContext = MelbeTo.Core.Helpers.AppContext;

namespace MelbeTo.Core.ViewModels
{
    public class MultipleSelectFollowUpQuestionViewModel : BaseChildQuestionViewModel, IRemove
    {
        /// <summary>
        /// Holding the token keeps the messenger subscription alive until Dispose releases it.
        /// </summary>
        private readonly MvxSubscriptionToken _multiSelectToken;
        /// <summary>
        /// Rows shown in the list; in the temperature modes a row's position is its SortOrder minus
        /// one.
        /// </summary>
        private ObservableCollection<ProductListFollowUpVO> _selectedProducts = new ObservableCollection<ProductListFollowUpVO>();
        private IList<Question> _childQuestions;
        private IList<Packet> _packetAnswers = new List<Packet>();
        private string _helpLabel = string.Empty;
        /// <summary>
        /// Set in Init when the first child question has the Temp answer type; it switches Init to
        /// one prebuilt row per product and MultiSelectUpdated to replacing rows in place.
        /// </summary>
        private bool _tempQuestionFlag;
        /// <summary>
        /// Comes from Init's equipmentTemp argument and selects the sensor-based rows.
        /// </summary>
        private bool _EquipmentTempFlag;
        public IList<Question> ChildQuestions
		{
			get
			{
				return _childQuestions;
			}
			set
			{
				_childQuestions = value;
				RaisePropertyChanged(() => ChildQuestions);
			}
		}

        public ObservableCollection<ProductListFollowUpVO> SelectedProducts
        {
            get
            {
                return _selectedProducts;
            }
            set
            {
                _selectedProducts = value;
                RaisePropertyChanged(() => SelectedProducts);
            }
        }

        public IList<Packet> PacketAnswers
        {
            get
            {
                return _packetAnswers;
            }
            set
            {
                _packetAnswers = value;
                RaisePropertyChanged(() => PacketAnswers);
            }
        }

        public string HelpLabel
        {
            get
            {
                return _helpLabel;
            }
            set 
            {
                _helpLabel = value;
                RaisePropertyChanged(() => HelpLabel);
            }            
        }
        public bool TempQuestionFlag
        {
            get
            {
                return _tempQuestionFlag;
            }
            set
            {
                _tempQuestionFlag = value;
                RaisePropertyChanged(() => TempQuestionFlag);
            }
        }

        public bool EquipmentTempFlag
        {
            get
            {
                return _EquipmentTempFlag;
            }
            set
            {
                _EquipmentTempFlag = value;
                RaisePropertyChanged(() => EquipmentTempFlag);
            }
        }

        /// <summary>
        /// Subscribes at construction; messages for other questions are filtered out in
        /// MultiSelectUpdated.
        /// </summary>
        public MultipleSelectFollowUpQuestionViewModel()
        {
            MvxTrace.Trace("MultipleSelectFollowUpQuestionViewModel()");
            var messenger = Mvx.Resolve<IMvxMessenger>();
            _multiSelectToken = messenger.Subscribe<MultipleSelectFollowUpUpdatedMessage>(MultiSelectUpdated);
        }

		/// <summary>
		/// Merges one returned packet into PacketAnswers, turns it into a display row and places
		/// that row in SelectedProducts according to the mode.
		/// </summary>
		private void MultiSelectUpdated(MultipleSelectFollowUpUpdatedMessage message)
		{
			var packet = message.Packet;
			// Only packets for this question's id are handled.
			if (packet == null || !string.Equals(packet.QuestionId, Question.QuestionId))
			{
				return;
			}

			if (PacketAnswers == null)
			{
				PacketAnswers = new List<Packet>();

			}

			// CreatedDate serves as the packet's identity: a packet with an existing timestamp
			// replaces that entry in place, otherwise it is appended.
			var mpPacket = PacketAnswers.FirstOrDefault(s => s.CreatedDate == packet.CreatedDate);

			if (mpPacket == null)
			{
				PacketAnswers.Add(packet);
			}
			else
			{
				int packetOnList = PacketAnswers.IndexOf(mpPacket);

				PacketAnswers[packetOnList] = packet;
			}

			var pfvo = new ProductListFollowUpVO();

			if (packet != null)		
			{
				pfvo.SortOrder = message.SortOrder;
				if (packet.Answers != null && packet.Answers.Count > 0)
				{
					// The answer that carries a ProductId names the row; every other answer
					// becomes a follow-up line sorted by its child question's SortOrder.
					foreach (var pa in packet.Answers)
					{
						if (pa.ProductId != null)
						{
							pfvo.ProductId = pa.ProductId;
							pfvo.Name = pa.ProductText;
                            pfvo.CreatedTime = packet.CreatedDate;

						}
						else 
						{
							var question = ChildQuestions.FirstOrDefault(s => s.QuestionId == pa.QuestionId);

							pfvo.Answers.Add(new FollowUpVO
								{
									QuestionId = pa.QuestionId,
									Name = pa.AnswerText,
									SortOrder = question.SortOrder
								});
						}

					}

				}
				//Sense Device Temp is set here
				if (packet.UserEntryAnswers != null && packet.UserEntryAnswers.Count > 0)
				{
										
					foreach (var uea in packet.UserEntryAnswers)
					{
						var question = ChildQuestions.FirstOrDefault(s => s.QuestionId == uea.QuestionId);

						// In equipment mode the follow-up line keeps the default SortOrder instead
						// of taking it from a child question.
						if (EquipmentTempFlag == true)
						{
							pfvo.Answers.Add(new FollowUpVO
							{
								QuestionId = uea.QuestionId,
								Name = uea.Answer,
							});
						}
						else
						{
							pfvo.Answers.Add(new FollowUpVO
							{
								QuestionId = uea.QuestionId,
								Name = uea.Answer,
								SortOrder = question.SortOrder
							});
						}

					}
				}

				// Only packets that name a product produce a visible row.
				if(pfvo.ProductId != null)
				{
					//adding product name temperature and answer
					if (TempQuestionFlag == false && EquipmentTempFlag == false)
					{
						// A matching row is removed before reinsertion so that an edited product
						// is not listed twice; the match uses ProductListFollowUpVO's equality.
						if(SelectedProducts.Contains(pfvo))
						{
							SelectedProducts.Remove(pfvo);
						}

						// SortOrder is a 1-based position. With 3 rows, SortOrder 2 inserts at
						// index 1, and SortOrder 4 fails 4 < 4 and is appended.
						if (pfvo.SortOrder < SelectedProducts.Count + 1)
						{
							SelectedProducts.Insert((pfvo.SortOrder - 1), pfvo);
						}
						else
						{
							SelectedProducts.Add(pfvo);
						}
						UpdateHelpLabel();
					}
					else
					{
						//Replacing questions with resend arguments with flagged one
						var removedresend = SelectedProducts.Where(x => x.ProductId == pfvo.ProductId).FirstOrDefault();
						pfvo.BackgroundColor = Color.TempRecorded;
						// The sender's InRange result decides which indicator is unhidden.
						if (message.InRange == true)
						{
							pfvo.HideInRange = false;
						}
						else
						{
							pfvo.HideNotInRange = false;
						}
						pfvo.SortOrder = removedresend.SortOrder;
						// A failed RemoveAt is swallowed so that the Insert below still runs.
						try
						{
							SelectedProducts.RemoveAt(removedresend.SortOrder - 1);
						}
						catch { }
						SelectedProducts.Insert(removedresend.SortOrder - 1, pfvo);
					}
				}

			}
			// PacketAnswers is a plain IList that was changed in place, so every binding is
			// refreshed.
			RaiseAllPropertiesChanged();
		}

		/// <summary>
		/// Must run after construction; base.Init supplies Question and AllQuestionList, which the
		/// rest of this method depends on.
		/// </summary>
		public void Init(string stringSurveyId, Guid id, int questionIndex, long questionId, bool equipmentTemp = false)
        {
            base.Init(stringSurveyId, id, questionIndex, questionId);

            var userState = AppContext.GetAppContext().UserSessionState;
            Feedback = string.Empty;
            LocalMediaList = null;


			EquipmentTempFlag = equipmentTemp;



            // Child questions are the ones whose ParentQuestionId, as a string, equals this
            // question's id.
            ChildQuestions = AllQuestionList.Where(source => string.Equals(source.ParentQuestionId.ToString(), Question.QuestionId)).ToList();
            // With no child questions, FirstOrDefault returns null and the dereference throws; the
            // catch leaves the temperature flag at its previous value.
            try
            {
                //If null or temperature question type
                if (ChildQuestions.FirstOrDefault().AnswerTypeId == (long)AnswerType.Temp)
                {
                    // Written through the field, so no property change is raised here.
                    _tempQuestionFlag = true;
                }
                else 
                {
                    _tempQuestionFlag = false;
                }
            }
            catch 
            {
                //If cannot find any question
            }

			// Packets from the current session come first; persisted answers are only a fallback
			// when the session holds none.
			PacketAnswers = userState.GetPackets(Id, Question.QuestionId);

			if (PacketAnswers == null || PacketAnswers.Count == 0)
            {
                var pa = AppContext.GetAppContext().GetPersistedAnswers(this.LocationId, this.TerritoryId, this.SurveyId, Question.QuestionId);

                if (pa != null && pa.Count > 0)
                {
                    PacketAnswers = new List<Packet>();
                    // Each persisted entry overwrites PacketAnswers, so the last entry's Answer
                    // list is the one used.
                    foreach (var ppac in pa)
                    {
                         PacketAnswers = ppac.Answer;
                    }

                    if (PacketAnswers != null)
                    {
                        // Each restored packet gets a fresh millisecond timestamp ("yyyy-MM-dd
                        // HH:mm:ss.fff"), and the 5 ms wait keeps those timestamps distinct,
                        // because CreatedDate is the packet key in MultiSelectUpdated and
                        // ChooseItem.
                        foreach (var p in PacketAnswers)
                        {
                            p.CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            Task.Delay(5).Wait();
                        }
                    }
				}
            }
            
			if (TempQuestionFlag == true)
			{

				var sortOrder = 0;
				// Product temperature mode: one row per product, ordered by SortOrder and then
				// Name, numbered 1..n so that each row's position matches its SortOrder.
				foreach (var product in (Question.ProductList.OrderBy(x => x.SortOrder).ThenBy(x => x.Name)))
				{
					sortOrder = sortOrder + 1;
					var pfvo = new ProductListFollowUpVO();
					pfvo.SortOrder = sortOrder;
					pfvo.ProductId = product.ProductId;
					pfvo.Name = product.Name;
					pfvo.CreatedTime = DateTime.Now.ToString();




					if (PacketAnswers != null)
					{
						// The packet whose answers mention this product supplies the last recorded
						// temperature.
						var packetlastTemp = PacketAnswers.FirstOrDefault(ans => ans.Answers.Any(a => a.ProductId == product.ProductId.ToString()));
						
						if (packetlastTemp != null && packetlastTemp.UserEntryAnswers != null && packetlastTemp.UserEntryAnswers.Count > 0)
						{
							try
							{
								// The first user-entry answer is parsed as the temperature. With
								// MinTemp 0 and MaxTemp 5, "7" shows the not-in-range indicator
								// and "3" shows the in-range one; text that fails to parse is
								// caught and leaves the row unrecorded.
								var tempValueTemp = Convert.ToDecimal(packetlastTemp.UserEntryAnswers[0].Answer);
								if (tempValueTemp > product.MaxTemp
									|| tempValueTemp < product.MinTemp)
								{
									pfvo.HideNotInRange = false;
								}
								else
								{
									pfvo.HideInRange = false;
								}
								pfvo.BackgroundColor = Color.TempRecorded;
								pfvo.Answers.Add(new FollowUpVO
								{
									QuestionId = packetlastTemp.UserEntryAnswers[0].QuestionId,
									Name = packetlastTemp.UserEntryAnswers[0].Answer,
									SortOrder = sortOrder
								});
							}
							catch
							{

							}
						}
					}



					SelectedProducts.Add(pfvo);
				}
				
			}
            else if (EquipmentTempFlag == true)
            {



				var sortOrder = 0;
				// Equipment mode: one row per sensor at this location, ordered by SensorName,
				// using the same matching and range check with double values.
				foreach (var sensor in (AppContext.GetAppContext().GetEquipments(LocationId).OrderBy(x => x.SensorName)))
				{
					sortOrder = sortOrder + 1;
					var pfvo = new ProductListFollowUpVO();
					pfvo.SortOrder = sortOrder;
					pfvo.ProductId = sensor.SensorId.ToString();
					pfvo.Name = sensor.SensorName;
					pfvo.CreatedTime = DateTime.Now.ToString();

					if (PacketAnswers != null)
					{
						var packetlastTemp = PacketAnswers.FirstOrDefault(ans => ans.Answers.Any(a => a.ProductId == sensor.SensorId.ToString()));

						if (packetlastTemp != null && packetlastTemp.UserEntryAnswers != null && packetlastTemp.UserEntryAnswers.Count > 0)
						{
							try
							{
								var tempValueTemp = Convert.ToDouble(packetlastTemp.UserEntryAnswers[0].Answer);
								if (tempValueTemp > sensor.MaxTemperature
									|| tempValueTemp < sensor.MinTemperature)
								{
									pfvo.HideNotInRange = false;
								}
								else
								{
									pfvo.HideInRange = false;
								}
								pfvo.BackgroundColor = Color.TempRecorded;
								pfvo.Answers.Add(new FollowUpVO
								{
									QuestionId = packetlastTemp.UserEntryAnswers[0].QuestionId,
									Name = packetlastTemp.UserEntryAnswers[0].Answer,
									SortOrder = sortOrder
								});
							}
							catch
							{

							}
						}
					}
					 



                    SelectedProducts.Add(pfvo);
                }

				// Returns early, so equipment mode skips UpdateHelpLabel.
				RaisePropertyChanged("Init");
				return;

            }
            else
            {
                // Will be set when user selects an item or if the user already has values stored these will get set via one of the init messages
                if (PacketAnswers != null)
                {
                    var index = 1;
                    // Default mode: rows are rebuilt from the packets in SortOrder. index still
                    // advances for packets without a product, so the numbering can skip values.
                    foreach (var packet in PacketAnswers.OrderBy(s => s.SortOrder))
                    {
                        var pfvo = new ProductListFollowUpVO();
                        pfvo.SortOrder = index;
						pfvo.CreatedTime = packet.CreatedDate;

						if (packet.Answers != null && packet.Answers.Count > 0)
                        {
                            foreach (var pa in packet.Answers)
                            {
                                if (pa.ProductId != null)
                                {
                                    pfvo.ProductId = pa.ProductId;
                                    pfvo.Name = pa.ProductText;
                                
                                }
                                else 
                                {
                                    var question = ChildQuestions.FirstOrDefault(s => s.QuestionId == pa.QuestionId);

                                    pfvo.Answers.Add(new FollowUpVO
                                        {
                                            QuestionId = pa.QuestionId,
                                            Name = pa.AnswerText,
                                            SortOrder = question.SortOrder
                                        });
                                }

                            }

                        }

                        if (packet.UserEntryAnswers != null && packet.UserEntryAnswers.Count > 0)
                        {
                            foreach (var uea in packet.UserEntryAnswers)
                            {
                                var question = ChildQuestions.FirstOrDefault(s => s.QuestionId == uea.QuestionId);

                                pfvo.Answers.Add(new FollowUpVO
                                {
                                    QuestionId = uea.QuestionId,
                                    Name = uea.Answer,
                                    SortOrder = question.SortOrder
                                });
                            }
                        }

                        // Packets with no product answer get no row.
                        if(pfvo.ProductId != null)
                        {
                            SelectedProducts.Add(pfvo);
                        }

                        index = index + 1;
                    }
                }
                UpdateHelpLabel();

            }
        }

        public ICommand ChooseItemCommand
        {
            get
            {
				// Created once on first access and reused afterwards.
				_chooseItemCommand = _chooseItemCommand ?? new MvxCommand<ProductListFollowUpVO>(ChooseItem);
                return _chooseItemCommand;
            }
        }

        private MvxCommand<ProductListFollowUpVO> _chooseItemCommand;
        public ICommand AddProductCommand
        {
            get
            {
                _addProductCommand = _addProductCommand ?? new MvxCommand(AddProduct);
                return _addProductCommand;
            }
        }
        MvxCommand _addProductCommand;

        MvxCommand<int> _removeCommand;
        public ICommand RemoveCommand
        {
            get
            {
                return _removeCommand ?? (_removeCommand = new MvxCommand<int>(Remove));
            }
        }

        /// <summary>
        /// Treats i as the same position in PacketAnswers and in SelectedProducts; the bound
        /// ObservableCollection is changed on the main thread.
        /// </summary>
        private void Remove(int i)
        {
            PacketAnswers.RemoveAt(i);

            InvokeOnMainThread(() => SelectedProducts.RemoveAt(i));
            UpdateHelpLabel();

            RaiseAllPropertiesChanged();
        }

        void ChooseItem(ProductListFollowUpVO pfvo)
        {
            var questionIndex = QuestionIndex; //Have to cache the value because clearing the backstack resets the index
            // Joins each row's ToString() result with commas and passes it to the list screen as
            // selectedItems.
            var currentRecordedProducts = String.Join(",", SelectedProducts);

            try
            {
                Packet packet = null;
                // In the temperature modes the packet is found through its first answer's
                // ProductId; otherwise through CreatedTime, which Init and MultiSelectUpdated copy
                // from the packet's CreatedDate.
                if(_tempQuestionFlag == true || _EquipmentTempFlag == true)
                {
                    packet = PacketAnswers.FirstOrDefault(s => s.Answers.FirstOrDefault().ProductId == pfvo.ProductId);

                }
                else
                {
                    packet = PacketAnswers.FirstOrDefault(s => s.CreatedDate == pfvo.CreatedTime);

                }
                if (packet != null)
				{
					// The chosen packet reaches the next screen through the shared
					// AppContext.MultiSelectPacket; if no packet matches, the existing value
					// stays.
					AppContext.GetAppContext().MultiSelectPacket = packet;
				}

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            ShowViewModel<MultipleSelectFollowUpListViewModel>(new
                {
                    stringSurveyId = SurveyId,
                    id = Id,
                    questionIndex,
                    productId = pfvo.ProductId,
                    productName = pfvo.Name,
                    productsAddedCount = SelectedProducts.Count + 1,
                    productIndex = pfvo.SortOrder,
                    selectedItems = currentRecordedProducts,
                    equipmentTemp = EquipmentTempFlag
                });
        }

        /// <summary>
        /// Opens the follow-up list for a new row; the question index comes from the session state
        /// rather than from QuestionIndex.
        /// </summary>
        private void AddProduct()
        {
            int index = AppContext.GetAppContext().UserSessionState.GetCurrentSurveyQuestionIndex(SurveyId, LocationId);
            var currentRecordedProducts = String.Join(",", SelectedProducts);
            // Only the product temperature flag is checked here, so equipment mode also takes this
            // branch.
            if (_tempQuestionFlag == false)
            {
                ShowViewModel<MultipleSelectFollowUpListViewModel>(new
                {
                    stringSurveyId = SurveyId,
                    id = Id,
                    questionIndex = index,
                    productIndex = SelectedProducts.Count + 1,
                    productsAddedCount = SelectedProducts.Count + 1,
                    selectedItems = currentRecordedProducts,

					
				});
            }
            else
            {
                try
                {

                    
                    // Temperature questions start at the product with the lowest SortOrder; an
                    // empty product list gives null, and the resulting exception is tracked.
                    var product = Question.ProductList.OrderBy(x => x.SortOrder).FirstOrDefault();
                    ShowViewModel<MultipleSelectFollowUpListViewModel>(new
                    {
                        stringSurveyId = SurveyId,
                        id = Id,
                        questionIndex = index,
                        productId = product.ProductId,
                        productName = product.Name,
                        productIndex = SelectedProducts.Count + 1,
                        productsAddedCount = 1,
                        selectedItems = currentRecordedProducts,

                        
                    });
                }
                catch (Exception ex)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                }
            }
         }

        public override void SaveData()
        {
            SaveData(false);
        }
		/// <summary>
		/// Clears the stored packets for this question first, so removed rows disappear. Each
		/// remaining packet is then assigned to PacketAnswer and base.SaveData is called once for
		/// it.
		/// </summary>
		public override void SaveData(bool initialViewSetupSave)
		{
			AppContext.GetAppContext().UserSessionState.RemovePacketsForQuestion(Id, SurveyId, Question.QuestionId);
			
			
			if (IsQuestionAnswered())
			{
				foreach (var tempPacket in PacketAnswers)
				{
					PacketAnswer = tempPacket;
					base.SaveData(true, true, initialViewSetupSave);
				}
			}
		}

        /// <summary>
        /// The question counts as answered as soon as at least one packet exists.
        /// </summary>
        public override bool IsQuestionAnswered()
        {
            return PacketAnswers != null && PacketAnswers.Count > 0;
        }

        /// <summary>
        /// Releases the messenger subscription so that no further updates reach this instance.
        /// </summary>
        public override void Dispose()
        {
            _multiSelectToken.Dispose();
        }

        /// <summary>
        /// The swipe hint is shown only while at least one row exists.
        /// </summary>
        private void UpdateHelpLabel()
        {
            HelpLabel = SelectedProducts.Count > 0 ? "Swipe to delete" : string.Empty;
        }
    }
}
