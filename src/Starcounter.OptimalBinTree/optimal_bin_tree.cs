/*
 * Builds binary trees whose leaves hold the given symbols, placing lighter-weighted symbols
 * deeper, in two ways. The Hu-Tucker builder keeps leaves in input order: it repeatedly merges the
 * lightest collection with the lightest partner it may reach, counting each symbol's depth, and
 * then rebuilds a tree level by level from those depths. The Huffman builder ignores order and
 * always joins the two lightest trees, kept in a sorted set. Both return null for empty input and
 * a single leaf for one symbol.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Starcounter.OptimalBinTree {
    /// <summary>
    /// Only leaves get a value; inner nodes keep default(T), and leaves have null children.
    /// </summary>
    public class bintree<T> {
        public bintree<T> left;
        public bintree<T> right;
        public T value;
    }

    public static class HuTuckerTreeBuilder {
        /// <summary>
        /// Tracks one symbol by its position in the input array, with the number of merges it has
        /// gone through so far.
        /// </summary>
        private class node_with_path_length {
            public int length;
            public int value_index;
        }

        /// <summary>
        /// A group of symbols already merged into one subtree, with the sum of their weights.
        /// </summary>
        private class node_collection {
            public IEnumerable<node_with_path_length> nodes;
            public double weight;
        }

        private static node_collection[] initialize_TC_nodes_list<T>(Tuple<T, double>[] alphabet_and_weights) {
            // Repeat yields one shared node object, and merge_nodes changes that same object, so
            // each symbol's depth count carries through every later merge.
            return alphabet_and_weights.Select((a, i) =>
                new node_collection {
                    nodes = Enumerable.Repeat(new node_with_path_length { length = 0, value_index = i }, 1),
                    weight = a.Item2,
                }).ToArray();
        }

        /// <summary>
        /// Returns the position of the first smallest element; the strict less-than keeps the
        /// earliest one on ties.
        /// </summary>
        private static int min_index<T>(IEnumerable<T> c) {
            var cp = Comparer<T>.Default;
            var enumerator = c.GetEnumerator();
            enumerator.MoveNext();
            var min = enumerator.Current;
            var min_index = 0;
            var current = 0;
            while (enumerator.MoveNext()) {
                current++;
                if (cp.Compare(enumerator.Current, min) < 0) {
                    min = enumerator.Current;
                    min_index = current;
                }
            }
            return min_index;
        }

        /// <summary>
        /// Walks outward from the given index past merged collections. It stops on and includes the
        /// first single-node collection, which is a still unmerged leaf, or stops at the array end.
        /// It returns inclusive bounds.
        /// </summary>
        private static Tuple<int, int> find_compatibility_range(node_collection[] nodes, int compatible_to_this) {
            var a = compatible_to_this;
            while (a > 0) {
                a--;
                if (nodes[a].nodes.Count() == 1)
                    break;
            }

            var b = compatible_to_this;
            while (b < nodes.Length - 1) {
                b++;
                if (nodes[b].nodes.Count() == 1)
                    break;
            }

            return Tuple.Create(a, b);
        }

        private static node_collection merge_nodes(node_collection n1, node_collection n2) {
            var merged = new node_collection {
                nodes = n1.nodes.Concat(n2.nodes).ToArray(),
                weight = n1.weight + n2.weight
            };
            // One more merge puts every symbol in both groups one level deeper.
            foreach (var node in merged.nodes)
                node.length++;
            return merged;
        }

        private static node_collection[] find_and_merge_next_compatible_nodes(node_collection[] nodes) {
            // The overall lightest collection, the earliest one on ties, is always one half of the
            // merge.
            var node_to_merge_index = min_index(nodes.Select(n => n.weight));

            var compatibility_range = find_compatibility_range(nodes, node_to_merge_index);

            var left_range = nodes.Skip(compatibility_range.Item1).Take(node_to_merge_index - compatibility_range.Item1);
            var right_range = nodes.Skip(node_to_merge_index + 1).Take(compatibility_range.Item2 - node_to_merge_index);
            var range = left_range.Concat(right_range);

            // Searches the reachable neighbours on both sides, skipping the chosen collection
            // itself.
            var candidate_index = min_index(range.Select(n => n.weight));
            // The candidate index is relative to the range start and skips the chosen node.
            // Example: range 2..6 with the chosen node at 4 gives candidates 2, 3, 5, 6, so
            // candidate 2 maps to 2+2=4, which becomes 5.
            var merge_index = compatibility_range.Item1 + candidate_index;
            if (merge_index >= node_to_merge_index)
                merge_index++;

            var merged = merge_nodes(nodes[node_to_merge_index], nodes[merge_index]);

            // The merged group takes the chosen node's slot and the partner's slot is dropped, so
            // the array shrinks by one per call.
            var updated_nodes = new node_collection[nodes.Length - 1];
            for (int i = 0, j = 0; j < nodes.Length; j++) {
                if (j == node_to_merge_index)
                    updated_nodes[i++] = merged;
                else if (j != merge_index)
                    updated_nodes[i++] = nodes[j];
            }
            return updated_nodes;
        }

        /// <summary>
        /// Merges until one collection remains; its nodes give the final depth of every symbol.
        /// </summary>
        private static node_collection build_TC_node_length<T>(Tuple<T, double>[] alphabet_and_weights) {
            var nodes = initialize_TC_nodes_list(alphabet_and_weights);
            while (nodes.Count() > 1)
                nodes = find_and_merge_next_compatible_nodes(nodes);
            return nodes.First();
        }

        private class bintree_with_value_index<T> {
            public int value_index;
            public bintree<T> tree;
        }

        /// <summary>
        /// Pairs neighbours at positions 2i and 2i+1 under a new parent. The parent takes its left
        /// child's value_index, so sorting keeps order when shallower leaves are added.
        /// </summary>
        private static bintree_with_value_index<T>[] grow_one_tree_level<T>(bintree_with_value_index<T>[] s) {
            var t = new bintree_with_value_index<T>[s.Length / 2];
            for (int i = 0; i < s.Length / 2; i++) {
                t[i] = new bintree_with_value_index<T> {
                    value_index = s[i * 2].value_index,
                    tree = new bintree<T> {
                        left = s[i * 2].tree,
                        right = s[i * 2 + 1].tree,
                    }
                };
            }
            return t;
        }

        public static bintree<T> Build<T>(Tuple<T, double>[] alphabet_and_weights) {
            if (alphabet_and_weights.Length == 0)
                return null;
            if (alphabet_and_weights.Length == 1)
                return new bintree<T> {
                    value = alphabet_and_weights[0].Item1
                };

            var tc_node_length = build_TC_node_length(alphabet_and_weights);

            var max_length = tc_node_length.nodes.Max(n => n.length);
            var trees = new bintree_with_value_index<T>[0];
            // Adds the leaves of depth l, sorts by input position, then joins pairs into level
            // l-1. Example: depths a=1, b=2, c=2; at l=2 b and c become (b,c); at l=1 a is added,
            // giving (a,(b,c)).
            for (int l = max_length; l > 0; l--) {
                trees = trees.Concat(
                    tc_node_length.nodes.Where(n => n.length == l)
                    .Select(n => new bintree_with_value_index<T> {
                        value_index = n.value_index,
                        tree = new bintree<T> {
                            value = alphabet_and_weights[n.value_index].Item1
                        }
                    })
                ).OrderBy(n => n.value_index).ToArray();
                trees = grow_one_tree_level(trees);
            }

            // Joins whatever is left into a single root.
            while (trees.Length != 1)
                trees = grow_one_tree_level(trees);

            return trees[0].tree;
        }
    }

    public static class HuffmanTreeBuilder {
        private class comparable_bintree_with_weight<T> {
            public double weight;
            /// <summary>
            /// Gives every entry a distinct sort key so the SortedSet never treats two equal
            /// weights as duplicates.
            /// </summary>
            public int unique_index;
            public bintree<T> tree;
        }

        private static comparable_bintree_with_weight<T> merge_trees<T>(comparable_bintree_with_weight<T> t1, comparable_bintree_with_weight<T> t2) {
            // The merged tree reuses t1's index, which is removed from the set, so the indices
            // stay distinct.
            return new comparable_bintree_with_weight<T> {
                tree = new bintree<T> {
                    left = t1.tree,
                    right = t2.tree,
                },
                weight = t1.weight + t2.weight,
                unique_index = t1.unique_index
            };
        }

        public static bintree<T> Build<T>(Tuple<T, double>[] alphabet_and_weights) {
            if (alphabet_and_weights.Length == 0)
                return null;

            var minheap = new SortedSet<comparable_bintree_with_weight<T>>(
                alphabet_and_weights.Select((a, i) =>
                    new comparable_bintree_with_weight<T> {
                        weight = a.Item2,
                        unique_index = i,
                        tree = new bintree<T> {
                            value = a.Item1
                        },
                    }),
                Comparer<comparable_bintree_with_weight<T>>.Create((b1, b2) => {
                    // Orders by weight first and then by index.
                    var result = Math.Sign(b1.weight - b2.weight);
                    if (result != 0)
                        return result;
                    return b1.unique_index - b2.unique_index;
                }));

            // Each pass joins the two lightest trees, with the lighter on the left, so the set
            // shrinks by one.
            while (minheap.Count > 1) {
                var x = merge_trees(minheap.ElementAt(0), minheap.ElementAt(1));
                // After the first removal the second-lightest becomes element 0, so the same
                // position is removed twice.
                minheap.Remove(minheap.ElementAt(0));
                minheap.Remove(minheap.ElementAt(0));
                minheap.Add(x);
            }

            return minheap.ElementAt(0).tree;
        }
    }
}
